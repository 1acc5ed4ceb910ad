/*
 * Holds a device's status as pairs of configured and measured values, and moves them between
 * packet bytes and observable properties. Serialize runs the HeaderPacket step first. It then
 * either reads the body through _Deserialize, which picks a handler by packet code, or writes it
 * through _Serialize, which emits the bandwidth for code 0x13 and zero-pads to 0x338 bytes. The
 * full status frame reader reads fields in a fixed wire order and copies each measured value into
 * its configured twin, so both sides agree afterwards. Setting FaultStatus also updates
 * FaultStatusWrong and passes the code to the owning Device.
 */
using Rennodex.Converter.Logger;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;
using System;

namespace Rennodex.VirtualChromatograph.CALNOREN.PDA
{
    internal class StatusInfoPacket : HeaderPacket
    {
        /// <summary>
        /// Owning device, set by both constructors. The FaultStatus setter and the 0x5B frame
        /// reader call into it, so it must not be null when either runs.
        /// </summary>
        private Device _device;

        private uint _deuteriumLampUseTimeConfig;

        /// <summary>
        /// This shares the alias DeuteriumLampUseTime with the measured property below. Only the
        /// attribute kind, config versus measured, tells the two apart; the same pairing holds for
        /// every alias in this class.
        /// </summary>
        [ConfigParameter(Alias = "DeuteriumLampUseTime")]
        public uint DeuteriumLampUseTimeConfig
        {
            get { return _deuteriumLampUseTimeConfig; }
            set { SetProperty(ref _deuteriumLampUseTimeConfig, value); }
        }

        private uint _deuteriumLampUseTimeMeasured;

        [MeasuredParameter(Alias = "DeuteriumLampUseTime")]
        public uint DeuteriumLampUseTimeMeasured
        {
            get { return _deuteriumLampUseTimeMeasured; }
            set { SetProperty(ref _deuteriumLampUseTimeMeasured, value); }
        }

        private uint _tungstenLampUseTimeConfig;

        [ConfigParameter(Alias = "TungstenLampUseTime")]
        public uint TungstenLampUseTimeConfig
        {
            get { return _tungstenLampUseTimeConfig; }
            set { SetProperty(ref _tungstenLampUseTimeConfig, value); }
        }

        private uint _tungstenLampUseTimeMeasured;

        [MeasuredParameter(Alias = "TungstenLampUseTime")]
        public uint TungstenLampUseTimeMeasured
        {
            get { return _tungstenLampUseTimeMeasured; }
            set { SetProperty(ref _tungstenLampUseTimeMeasured, value); }
        }

        private uint _deuteriumLampTimeConfig;

        [ConfigParameter(Alias = "DeuteriumLampTime")]
        public uint DeuteriumLampTimeConfig
        {
            get { return _deuteriumLampTimeConfig; }
            set { SetProperty(ref _deuteriumLampTimeConfig, value); }
        }

        private uint _deuteriumLampTimeMeasured;

        [MeasuredParameter(Alias = "DeuteriumLampTime")]
        public uint DeuteriumLampTimeMeasured
        {
            get { return _deuteriumLampTimeMeasured; }
            set { SetProperty(ref _deuteriumLampTimeMeasured, value); }
        }

        private uint _tungstenLampTimeConfig;

        [ConfigParameter(Alias = "TungstenLampTime")]
        public uint TungstenLampTimeConfig
        {
            get { return _tungstenLampTimeConfig; }
            set { SetProperty(ref _tungstenLampTimeConfig, value); }
        }

        private uint _tungstenLampTimeMeasured;

        [MeasuredParameter(Alias = "TungstenLampTime")]
        public uint TungstenLampTimeMeasured
        {
            get { return _tungstenLampTimeMeasured; }
            set { SetProperty(ref _tungstenLampTimeMeasured, value); }
        }

        private bool _isDeuteriumLampOnConfig;

        /// <summary>
        /// The lamp-on config flags carry ModeParameter rather than ConfigParameter, unlike the
        /// other config values here.
        /// </summary>
        [ModeParameter(Alias = "IsDeuteriumLampOn")]
        public bool IsDeuteriumLampOnConfig
        {
            get { return _isDeuteriumLampOnConfig; }
            set { SetProperty(ref _isDeuteriumLampOnConfig, value); }
        }

        private bool _isDeuteriumLampOnMeasured;

        [MeasuredParameter(Alias = "IsDeuteriumLampOn")]
        public bool IsDeuteriumLampOnMeasured
        {
            get { return _isDeuteriumLampOnMeasured; }
            set { SetProperty(ref _isDeuteriumLampOnMeasured, value); }
        }

        private bool _isTungstenLampOnConfig;

        [ModeParameter(Alias = "IsTungstenLampOn")]
        public bool IsTungstenLampOnConfig
        {
            get { return _isTungstenLampOnConfig; }
            set { SetProperty(ref _isTungstenLampOnConfig, value); }
        }

        private bool _isTungstenLampOnMeasured;

        [MeasuredParameter(Alias = "IsTungstenLampOn")]
        public bool IsTungstenLampOnMeasured
        {
            get { return _isTungstenLampOnMeasured; }
            set { SetProperty(ref _isTungstenLampOnMeasured, value); }
        }

        /// <summary>
        /// One backing field serves both the config and the measured shutter property, so they can
        /// never differ. The setter names IsShutterOnMeasured as an extra changed property, so
        /// listeners of the read-only twin are notified too.
        /// </summary>
        private bool _isShutterOn;

        [ConfigParameter(Alias = "IsShutterOn")]
        public bool IsShutterOnConfig
        {
            get { return _isShutterOn; }
            set { SetProperty(ref _isShutterOn, value, "IsShutterOnConfig", new string[] { "IsShutterOnMeasured" }); }
        }

        /// <summary>
        /// This is a read-only view of _isShutterOn. It changes only through IsShutterOnConfig, for
        /// example when a 0x0b or 0x0c packet is read.
        /// </summary>
        [MeasuredParameter(Alias = "IsShutterOn")]
        public bool IsShutterOnMeasured
        {
            get { return _isShutterOn; }
        }

        /// <summary>
        /// Uses the same shared-field pattern as the shutter. Codes 0x0d and 0x0e set it through
        /// IsFilterOnConfig, and IsFilterOnMeasured mirrors it.
        /// </summary>
        private bool _isFilterOn;

        [ConfigParameter(Alias = "IsFilterOn")]
        public bool IsFilterOnConfig
        {
            get { return _isFilterOn; }
            set { SetProperty(ref _isFilterOn, value, "IsFilterOnConfig", new string[] { "IsFilterOnMeasured" }); }
        }

        [MeasuredParameter(Alias = "IsFilterOn")]
        public bool IsFilterOnMeasured
        {
            get { return _isFilterOn; }
        }

        /// <summary>
        /// There are four calibration slots each for config and measured. Properties 1 to 4 map to
        /// indices 0 to 3 and to aliases CalibrationA to D. SetProperty receives a ref to the array
        /// element, so the value is stored in the array itself.
        /// </summary>
        private readonly float[] _calibrationC = new float[4];
        private readonly float[] _calibrationM = new float[4];

        [ConfigParameter(Alias = "CalibrationA")]
        public float Calibration1C
        {
            get { return _calibrationC[0]; }
            set { SetProperty(ref _calibrationC[0], value); }
        }

        [MeasuredParameter(Alias = "CalibrationA")]
        public float Calibration1M
        {
            get { return _calibrationM[0]; }
            set { SetProperty(ref _calibrationM[0], value); }
        }

        [ConfigParameter(Alias = "CalibrationB")]
        public float Calibration2C
        {
            get { return _calibrationC[1]; }
            set { SetProperty(ref _calibrationC[1], value); }
        }

        [MeasuredParameter(Alias = "CalibrationB")]
        public float Calibration2M
        {
            get { return _calibrationM[1]; }
            set { SetProperty(ref _calibrationM[1], value); }
        }

        [ConfigParameter(Alias = "CalibrationC")]
        public float Calibration3C
        {
            get { return _calibrationC[2]; }
            set { SetProperty(ref _calibrationC[2], value); }
        }

        [MeasuredParameter(Alias = "CalibrationC")]
        public float Calibration3M
        {
            get { return _calibrationM[2]; }
            set { SetProperty(ref _calibrationM[2], value); }
        }

        [ConfigParameter(Alias = "CalibrationD")]
        public float Calibration4C
        {
            get { return _calibrationC[3]; }
            set { SetProperty(ref _calibrationC[3], value); }
        }

        [MeasuredParameter(Alias = "CalibrationD")]
        public float Calibration4M
        {
            get { return _calibrationM[3]; }
            set { SetProperty(ref _calibrationM[3], value); }
        }
        /// <summary>
        /// Handles code 0x27 by reading the four measured calibration floats in slot order. Unlike
        /// the frame reader, it leaves the config slots untouched.
        /// </summary>
        private void _DeserializeCalibration(Wrapper wrapper)
        {
            wrapper.AsSingle(() => Calibration1M, v => Calibration1M = v);
            wrapper.AsSingle(() => Calibration2M, v => Calibration2M = v);
            wrapper.AsSingle(() => Calibration3M, v => Calibration3M = v);
            wrapper.AsSingle(() => Calibration4M, v => Calibration4M = v);
        }

        /// <summary>
        /// A single bandwidth value with no measured twin. All three frame codes read it, and code
        /// 0x13 is the only code that also writes it.
        /// </summary>
        private int _bandWidth;

        [ConfigParameter(Alias = "BandWidth")]
        public int BandWidth
        {
            get { return _bandWidth; }
            set { SetProperty(ref _bandWidth, value); }
        }

        /// <summary>
        /// The six input and output pairs below are filled only by 0x5B and 0x26 frames, each
        /// measured value then copied into its config twin.
        /// </summary>
        private int _markInputConfig;

        [ConfigParameter(Alias = "MarkInput")]
        public int MarkInputConfig
        {
            get { return _markInputConfig; }
            set { SetProperty(ref _markInputConfig, value); }
        }

        private int _markInputMeasured;

        [MeasuredParameter(Alias = "MarkInput")]
        public int MarkInputMeasured
        {
            get { return _markInputMeasured; }
            set { SetProperty(ref _markInputMeasured, value); }
        }

        private int _startInputConfig;

        [ConfigParameter(Alias = "StartInput")]
        public int StartInputConfig
        {
            get { return _startInputConfig; }
            set { SetProperty(ref _startInputConfig, value); }
        }

        private int _startInputMeasured;

        [MeasuredParameter(Alias = "StartInput")]
        public int StartInputMeasured
        {
            get { return _startInputMeasured; }
            set { SetProperty(ref _startInputMeasured, value); }
        }

        private int _readyInputConfig;

        [ConfigParameter(Alias = "ReadyInput")]
        public int ReadyInputConfig
        {
            get { return _readyInputConfig; }
            set { SetProperty(ref _readyInputConfig, value); }
        }

        private int _readyInputMeasured;

        [MeasuredParameter(Alias = "ReadyInput")]
        public int ReadyInputMeasured
        {
            get { return _readyInputMeasured; }
            set { SetProperty(ref _readyInputMeasured, value); }
        }

        private int _markOutputConfig;

        [ConfigParameter(Alias = "MarkOutput")]
        public int MarkOutputConfig
        {
            get { return _markOutputConfig; }
            set { SetProperty(ref _markOutputConfig, value); }
        }

        private int _markOutputMeasured;

        [MeasuredParameter(Alias = "MarkOutput")]
        public int MarkOutputMeasured
        {
            get { return _markOutputMeasured; }
            set { SetProperty(ref _markOutputMeasured, value); }
        }

        private int _startOutputConfig;

        [ConfigParameter(Alias = "StartOutput")]
        public int StartOutputConfig
        {
            get { return _startOutputConfig; }
            set { SetProperty(ref _startOutputConfig, value); }
        }

        private int _startOutputMeasured;

        [MeasuredParameter(Alias = "StartOutput")]
        public int StartOutputMeasured
        {
            get { return _startOutputMeasured; }
            set { SetProperty(ref _startOutputMeasured, value); }
        }

        private int _readyOutputConfig;

        [ConfigParameter(Alias = "ReadyOutput")]
        public int ReadyOutputConfig
        {
            get { return _readyOutputConfig; }
            set { SetProperty(ref _readyOutputConfig, value); }
        }

        private int _readyOutputMeasured;

        [MeasuredParameter(Alias = "ReadyOutput")]
        public int ReadyOutputMeasured
        {
            get { return _readyOutputMeasured; }
            set { SetProperty(ref _readyOutputMeasured, value); }
        }

        private int _faultStatus;

        [MeasuredParameter(Alias = "FaultStatus")]
        public int FaultStatus
        {
            get { return _faultStatus; }
            set 
            {
                // Any positive code sets the warning flag, while zero or a negative code clears
                // it. The raw value is then handed to the device, whatever it is.
                SetProperty(ref _faultStatus, value);
                FaultStatusWrong = value > 0;
                _device.CheckSatus(value);
            }
        }

        /// <summary>
        /// Public so listeners can match the change notification that FaultStatusWrong raises.
        /// </summary>
        public const string FaultStatusWrongPropertyName = "FaultStatusWrong";

        private bool _faultStatusWrong;

        [WarningParameter(Alias = "FaultStatus")]
        public bool FaultStatusWrong
        {
            get { return _faultStatusWrong; }
            set 
            { 
                // Assigns without comparing and raises the notification on every set, so each
                // FaultStatus write re-announces the flag even when it stays the same.
                _faultStatusWrong = value;
                RaisePropertyChanged(FaultStatusWrongPropertyName);
            }
        }

        private bool _isFaultOn;

        /// <summary>
        /// Written only when a 0x58 packet is read, through _DeserializeFaultSwitch.
        /// </summary>
        [ConfigParameter(Alias = "IsFaultOn")]
        public bool IsFaultOn
        {
            get { return _isFaultOn; }
            set { SetProperty(ref _isFaultOn, value); }
        }

        private void _DeserializeFaultSwitch(Wrapper wrapper)
        {
            wrapper.AsSingle(() => IsFaultOn, v => IsFaultOn = v);
        }

        private float _firmwareVersion;

        /// <summary>
        /// Read as a float from 0x5B and 0x26 frames only.
        /// </summary>
        [ConfigParameter(Alias = "FirmwareVersion")]
        public float FirmwareVersion
        {
            get { return _firmwareVersion; }
            set { SetProperty(ref _firmwareVersion, value); }
        }

        /// <summary>
        /// Filled only by 0x5B frames, as their last field, and not exposed by any property.
        /// </summary>
        private float _responseTime;

        /// <summary>
        /// The first base argument, 91, is 0x5B in hex, the frame code with the longest body in
        /// _DeserializeFrameStatusInfo.
        /// </summary>
        public StatusInfoPacket(Device device)
            : base(91, 0, "StatusInfoPacket")
        {
            _device = device;
        }

        /// <summary>
        /// 19 is 0x13, the only code for which _Serialize writes a bandwidth.
        /// </summary>
        public StatusInfoPacket(Device device, int bandWidth)
            : base(19, 1, "StatusInfoPacket")
        {
            _device = device;
            // Assigned to the field directly rather than through BandWidth, so no change
            // notification fires during construction.
            _bandWidth = bandWidth;
        }

        /// <summary>
        /// Handles code 0x3D by reading the use time first, then the time. These arrive in the
        /// properties' own uint form, whereas the frame reader reads them as floats and converts.
        /// Config values are not touched.
        /// </summary>
        private void _DeserializeTungstenLampTimes(Wrapper wrapper)
        {
            wrapper.AsSingle(() => TungstenLampUseTimeMeasured, v => TungstenLampUseTimeMeasured = v);
            wrapper.AsSingle(() => TungstenLampTimeMeasured, v => TungstenLampTimeMeasured = v);
        }

        /// <summary>
        /// Handles code 0x2C in the same way as the tungsten reader: two uint measured times, use
        /// time first, config left as it was.
        /// </summary>
        private void _DeserializeDeuteriumLampTimes(Wrapper wrapper)
        {
            wrapper.AsSingle(() => DeuteriumLampUseTimeMeasured, v => DeuteriumLampUseTimeMeasured = v);
            wrapper.AsSingle(() => DeuteriumLampTimeMeasured, v => DeuteriumLampTimeMeasured = v);
        }

        /// <summary>
        /// Accepts finite values from 0 up to UInt32.MaxValue. NaN, negatives and both infinities
        /// fail with result 0. Convert.ToUInt32 rounds to the nearest integer with halves going to
        /// even, so 12.6f gives 13 and 12.5f gives 12.
        /// </summary>
        private bool _TryConvertFloatToUInt32(float value, out uint result)
        {
            var ret = true;
            result = 0;
            if (value > UInt32.MaxValue || value < 0 || float.IsNaN(value))
            {
                ret = false;
            }
            else
            {
                result = Convert.ToUInt32(value);
            }
            return ret;
        }

        /// <summary>
        /// Reads a status frame body from a sequential reader, so the order of the blocks below is
        /// the wire layout and must not change. For 0x5B the order is absorbance data, lamp times,
        /// lamp flags, calibration, bandwidth, I/O, fault status, firmware and response time. A
        /// 0x26 frame has the same layout without the first and last items, and a 0x13 frame
        /// carries only the bandwidth.
        /// </summary>
        private void _DeserializeFrameStatusInfo(ReaderWrapper wrapper, uint code)
        {
            // Count rises once for every frame handled here, before any field is read.
            Count++;
            if (0x5B == code)
            {
                // In 0x5B frames the absorbance block comes first and is consumed by the device's
                // measured data before any status field is read.
                _device.MeasuredData.FillMwAbsorbance(wrapper);               
            }
            if ((0x5B == code) || (0x26 == code))
            {
                float tmpSingle = 0.0f;
                uint tmpUInt32 = 0;

                // The read value lands in tmpSingle rather than in the uint property, so a value
                // that fails conversion never reaches it. The getter is cast to float to match the
                // float field.
                wrapper.AsSingle(() => (float)DeuteriumLampUseTimeMeasured, v => tmpSingle = v);
                if (_TryConvertFloatToUInt32(tmpSingle, out tmpUInt32))
                {
                    DeuteriumLampUseTimeMeasured = tmpUInt32;
                    // Config follows the measured value only after a successful conversion.
                    DeuteriumLampUseTimeConfig = _deuteriumLampUseTimeMeasured;
                }
                else
                {
                    // On a failed conversion the previous value is kept and the code, DataSize,
                    // DataStart and raw float are logged. The float has still been consumed, so
                    // the fields after it stay aligned.
                    EventsLogger.Error(this, null, String.Format("Error deserialize StatusInfoPacket (DeuteriumLampUseTime) {0:X2} {1} {2} {3}...", code, DataSize, DataStart, tmpSingle));
               }
                wrapper.AsSingle(() => (float)TungstenLampUseTimeMeasured, v => tmpSingle = v);
                if (_TryConvertFloatToUInt32(tmpSingle, out tmpUInt32))
                {
                    TungstenLampUseTimeMeasured = tmpUInt32;
                    TungstenLampUseTimeConfig = _tungstenLampUseTimeMeasured;
                }
                else
                {
                    EventsLogger.Error(this, null, String.Format("Error deserialize StatusInfoPacket (TungstenLampUseTime) {0:X2} {1} {2} {3}...", code, DataSize, DataStart, tmpSingle));
               }

                wrapper.AsSingle(() => (float)DeuteriumLampTimeMeasured, v => tmpSingle = v);
                if (_TryConvertFloatToUInt32(tmpSingle, out tmpUInt32))
                {
                    DeuteriumLampTimeMeasured = tmpUInt32;
                    DeuteriumLampTimeConfig = _deuteriumLampTimeMeasured;
                }
                else
                {
                    EventsLogger.Error(this, null, String.Format("Error deserialize StatusInfoPacket (DeuteriumLampTime) {0:X2} {1} {2} {3}...", code, DataSize, DataStart, tmpSingle));
               }

                wrapper.AsSingle(() => (float)TungstenLampTimeMeasured, v => tmpSingle = v);
                if (_TryConvertFloatToUInt32(tmpSingle, out tmpUInt32))
                {
                    TungstenLampTimeMeasured = tmpUInt32;
                    TungstenLampTimeConfig = _tungstenLampTimeMeasured;
                }
                else
                {
                    EventsLogger.Error(this, null, String.Format("Error deserialize StatusInfoPacket (TungstenLampTime) {0:X2} {1} {2} {3}...", code, DataSize, DataStart, tmpSingle));
                }

                // Lamp flags and calibration values are read straight into the measured properties
                // and then mirrored into config, with no range check.
                wrapper.AsSingle(() => IsDeuteriumLampOnMeasured, v => IsDeuteriumLampOnMeasured = v);
                IsDeuteriumLampOnConfig = IsDeuteriumLampOnMeasured;

                wrapper.AsSingle(() => IsTungstenLampOnMeasured, v => IsTungstenLampOnMeasured = v);
                IsTungstenLampOnConfig = IsTungstenLampOnMeasured;

                wrapper.AsSingle(() => Calibration1M, v => Calibration1M = v);
                Calibration1C = Calibration1M;
                wrapper.AsSingle(() => Calibration2M, v => Calibration2M = v);
                Calibration2C = Calibration2M;
                wrapper.AsSingle(() => Calibration3M, v => Calibration3M = v);
                Calibration3C = Calibration3M;
                wrapper.AsSingle(() => Calibration4M, v => Calibration4M = v);
                Calibration4C = Calibration4M;
            }
            // 0x13 joins the other two codes only here, so a 0x13 frame reads nothing but the
            // bandwidth.
            if ((0x5B == code) || (0x26 == code) || (0x13 == code))
            {
                wrapper.AsSingle(() => BandWidth, v => BandWidth = v);
            }
            if ((0x5B == code) || (0x26 == code))
            {
                // Each I/O value is read into its measured property and then copied to config, in
                // the fixed order mark, start, ready for inputs, then outputs.
                wrapper.AsSingle(() => MarkInputMeasured, v => MarkInputMeasured = v);
                MarkInputConfig = MarkInputMeasured;

                wrapper.AsSingle(() => StartInputMeasured, v => StartInputMeasured = v);
                StartInputConfig = StartInputMeasured;

                wrapper.AsSingle(() => ReadyInputMeasured, v => ReadyInputMeasured = v);
                ReadyInputConfig = ReadyInputMeasured;

                wrapper.AsSingle(() => MarkOutputMeasured, v => MarkOutputMeasured = v);
                MarkOutputConfig = MarkOutputMeasured;

                wrapper.AsSingle(() => StartOutputMeasured, v => StartOutputMeasured = v);
                StartOutputConfig = StartOutputMeasured;

                wrapper.AsSingle(() => ReadyOutputMeasured, v => ReadyOutputMeasured = v);
                ReadyOutputConfig = ReadyOutputMeasured;

                // Goes through the FaultStatus setter, so reading a frame also refreshes
                // FaultStatusWrong and calls the device's check.
                wrapper.AsSingle(() => FaultStatus, v => FaultStatus = v);

                wrapper.AsSingle(() => FirmwareVersion, v => FirmwareVersion = v);
            }
            if (0x5B == code)
            {
                // Written to the private field with no notification, and only for 0x5B frames.
                wrapper.AsSingle(() => _responseTime, v => _responseTime = v);
            }
        }
        /// <summary>
        /// Dispatches on the packet code. Codes 0x0b to 0x12 read no body here and only flip a
        /// shutter, filter or lamp state. Any code not listed reads nothing beyond the header.
        /// </summary>
        private void _Deserialize(ReaderWrapper wrapper)
        {
            switch (((IPacket)this).Code)
            {
                case 0x0b:
                    IsShutterOnConfig = true;
                    break;

                case 0x0c:
                    IsShutterOnConfig = false;
                    break;

                case 0x0d:
                    IsFilterOnConfig = true;
                    break;

                case 0x0e:
                    IsFilterOnConfig = false;
                    break;

                case 0x0f:
                    // The lamp codes set only the measured flag. The config flag keeps its value
                    // until the next 0x5B or 0x26 frame copies it over.
                    IsDeuteriumLampOnMeasured = true;
                    break;

                case 0x10:
                    IsDeuteriumLampOnMeasured = false;
                    break;

                case 0x11:
                    IsTungstenLampOnMeasured = true;
                    break;

                case 0x12:
                    IsTungstenLampOnMeasured = false;
                    break;

                case 0x26:
                case 0x13:
                case 0x5B:
                    // All three frame codes share one reader, which uses the code to decide which
                    // blocks are present.
                    _DeserializeFrameStatusInfo(wrapper, ((IPacket)this).Code);
                    break;

                case 0x27:
                    // The remaining codes each read a partial body into measured values only.
                    _DeserializeCalibration(wrapper);
                    break;

                case 0x2C:
                    _DeserializeDeuteriumLampTimes(wrapper);
                    break;

                case 0x3D:
                    _DeserializeTungstenLampTimes(wrapper);
                    break;

                case 0x58:
                    _DeserializeFaultSwitch(wrapper);
                    break;
            }
        }

        /// <summary>
        /// Writes the body that follows the header. Only code 0x13 has content, and every code is
        /// then zero-padded up to an absolute position of 0x338, which is 824 bytes.
        /// </summary>
        private void _Serialize(WriterWrapper wrapper)
        {
            var code = ((IPacket)this).Code;
            if (0x13 == code)
            {
                wrapper.AsSingle(() => BandWidth, v => BandWidth = v);
            }

            // Worked example: if the header and bandwidth end at position 20, padSize is 824 - 20
            // = 804. The padding assumes the written content ends at or before 0x338.
            var padSize = (int)(0x338 - wrapper.Position);
            // A new byte array is zero-filled, so the padding is all zeros. The setter lambda does
            // nothing because this path only writes.
            wrapper.AsBytes(padSize, () => new byte[padSize], v => { });
        }

        public override void Serialize(Wrapper wrapper)
        {
            // The header step runs first, so the body is read or written from the position right
            // after it.
            base.Serialize(wrapper);
            // The wrapper's runtime type picks the direction. A wrapper that is neither a reader
            // nor a writer gets only the header step.
            var rw = wrapper as ReaderWrapper;
            if (rw != null)
            {
                _Deserialize(rw);
            }
            var ww = wrapper as WriterWrapper;
            if (ww != null)
            {
                _Serialize(ww);
            }
        }
    }
}
