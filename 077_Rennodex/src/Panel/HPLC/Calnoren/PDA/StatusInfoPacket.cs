/*
 * Holds the status of a PDA detector as pairs of configured and measured values: lamp times and
 * lamp states, shutter, filter, four calibration coefficients, band width, mark/start/ready inputs
 * and outputs, fault and firmware. Serialize is the single entry point. A ReaderWrapper runs the
 * base header first and then _Deserialize, which switches on the packet Code to decide how many
 * payload fields to read. A WriterWrapper runs _Serialize, which writes the header, writes the
 * band width for a set-bandwidth request, and zero-pads the packet to 824 bytes. For frame codes
 * 91, 38 and 19, _DeserializeFrameStatusInfo reads a fixed ordered field sequence and copies each
 * measured value onto its configured twin.
 */
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;
using Rennodex.Converter.Logger;
using System;

namespace Rennodex.Panel.HPLC.Calnoren.PDA
{
    public class StatusInfoPacket: HeaderPacket
    {
        /// <summary>
        /// Instrument passed to either constructor; only the code-91 path uses it, to hand the
        /// reader to its MeasuredData before any status field is read.
        /// </summary>
        private Instrument _device= null;

        #region Members

        /// <summary>
        /// Most values come as a Config/Measured pair sharing one Alias, one tagged
        /// AssignedParameter and the other MeasuredParameter; every setter goes through the base
        /// class's SetProperty.
        /// </summary>
        private uint _deuteriumLampUseTimeConfig = 0;
        private uint _deuteriumLampUseTimeMeasured = 0;
        private uint _tungstenLampUseTimeConfig = 0;
        private uint _tungstenLampUseTimeMeasured = 0;
        private uint _deuteriumLampTimeConfig = 0;
        private uint _deuteriumLampTimeMeasured = 0;
        private uint _tungstenLampTimeConfig = 0;
        private uint _tungstenLampTimeMeasured = 0;
        private bool _isDeuteriumLampOnConfig = false;
        private bool _isDeuteriumLampOnMeasured = false;
        private bool _isTungstenLampOnConfig = false;
        private bool _isTungstenLampOnMeasured = false;
        /// <summary>
        /// One field backs both the Config and the Measured shutter properties, so the two can
        /// never disagree; _isFilterOn below works the same way.
        /// </summary>
        private bool _isShutterOn = false;
        private bool _isFilterOn = false;
        /// <summary>
        /// Index 0..3 backs Calibration1..4 (aliases CalibrationA..D); the array reference is
        /// readonly but its elements are written through SetProperty by ref.
        /// </summary>
        private readonly float[] _calibrationC = new float[4];
        private readonly float[] _calibrationM = new float[4];
        private int _bandWidth = 0;
        private int _markInputConfig = 0;
        private int _markInputMeasured = 0;
        private int _startInputConfig = 0;
        private int _startInputMeasured = 0;
        private int _readyInputConfig = 0;
        private int _readyInputMeasured = 0;
        private int _markOutputConfig = 0;
        private int _markOutputMeasured = 0;
        private int _startOutputConfig = 0;
        private int _startOutputMeasured = 0;
        private int _readyOutputConfig = 0;
        private int _readyOutputMeasured = 0;
        private int _faultStatus = 0;
        private bool _isFaultOn = false;
        /// <summary>
        /// Filled from status frames although it is exposed under an AssignedParameter alias.
        /// </summary>
        private float _firmwareVersion = 0;
        /// <summary>
        /// Read only as the last field of a code-91 frame; no property exposes it.
        /// </summary>
        private float _responseTime = 0;

        #endregion Members

        #region Properties

        [AssignedParameter(Alias = Components.ParameterNames.DeuteriumLampUseTime)]
        public uint DeuteriumLampUseTimeConfig
        {
            get => _deuteriumLampUseTimeConfig;
            set => SetProperty(ref _deuteriumLampUseTimeConfig, value);
        }

        [MeasuredParameter(Alias = Components.ParameterNames.DeuteriumLampUseTime)]
        public uint DeuteriumLampUseTimeMeasured
        {
            get => _deuteriumLampUseTimeMeasured;
            set => SetProperty(ref _deuteriumLampUseTimeMeasured, value);
        }

        [AssignedParameter(Alias = Components.ParameterNames.TungstenLampUseTime)]
        public uint TungstenLampUseTimeConfig
        {
            get => _tungstenLampUseTimeConfig;
            set => SetProperty(ref _tungstenLampUseTimeConfig, value);
        }

        [MeasuredParameter(Alias = Components.ParameterNames.TungstenLampUseTime)]
        public uint TungstenLampUseTimeMeasured
        {
            get => _tungstenLampUseTimeMeasured;
            set => SetProperty(ref _tungstenLampUseTimeMeasured, value);
        }

        [AssignedParameter(Alias = Components.ParameterNames.DeuteriumLampTime)]
        public uint DeuteriumLampTimeConfig
        {
            get => _deuteriumLampTimeConfig;
            set => SetProperty(ref _deuteriumLampTimeConfig, value);
        }

        [MeasuredParameter(Alias = Components.ParameterNames.DeuteriumLampTime)]
        public uint DeuteriumLampTimeMeasured
        {
            get => _deuteriumLampTimeMeasured;
            set => SetProperty(ref _deuteriumLampTimeMeasured, value);
        }

        [AssignedParameter(Alias = Components.ParameterNames.TungstenLampTime)]
        public uint TungstenLampTimeConfig
        {
            get => _tungstenLampTimeConfig;
            set => SetProperty(ref _tungstenLampTimeConfig, value);
        }

        [MeasuredParameter(Alias = Components.ParameterNames.TungstenLampTime)]
        public uint TungstenLampTimeMeasured
        {
            get => _tungstenLampTimeMeasured;
            set => SetProperty(ref _tungstenLampTimeMeasured, value);
        }

        [AssignedParameter(Alias = Components.ParameterNames.IsDeuteriumLampOnMode)]
        public bool IsDeuteriumLampOnConfig
        {
            get => _isDeuteriumLampOnConfig;
            set => SetProperty(ref _isDeuteriumLampOnConfig, value);
        }

        [MeasuredParameter(Alias = Components.ParameterNames.IsDeuteriumLampOn)]
        public bool IsDeuteriumLampOnMeasured
        {
            get => _isDeuteriumLampOnMeasured;
            set => SetProperty(ref _isDeuteriumLampOnMeasured, value);
        }

        [AssignedParameter(Alias = Components.ParameterNames.IsTungstenLampOnMode)]
        public bool IsTungstenLampOnConfig
        {
            get => _isTungstenLampOnConfig;
            set => SetProperty(ref _isTungstenLampOnConfig, value);
        }

        [MeasuredParameter(Alias = Components.ParameterNames.IsTungstenLampOn)]
        public bool IsTungstenLampOnMeasured
        {
            get => _isTungstenLampOnMeasured;
            set => SetProperty(ref _isTungstenLampOnMeasured, value);
        }

        [AssignedParameter(Alias = Components.ParameterNames.IsShutterOn)]
        public bool IsShutterOnConfig
        {
            get => _isShutterOn;
            // Both property names are passed so that a change raised for the Config side also
            // names IsShutterOnMeasured, which has no setter of its own.
            set => SetProperty(ref _isShutterOn, value, nameof(IsShutterOnConfig), nameof(IsShutterOnMeasured));
        }

        [MeasuredParameter(Alias = Components.ParameterNames.IsShutterOn)]
        public bool IsShutterOnMeasured
        {
            // Read-only; reports whatever IsShutterOnConfig last stored in the shared field.
            get => _isShutterOn;
        }
        
        [AssignedParameter(Alias = Components.ParameterNames.IsFilterOn)]
        public bool IsFilterOnConfig
        {
            get => _isFilterOn;
            // Same shared-field scheme as the shutter: setting the config also updates what
            // IsFilterOnMeasured returns.
            set => SetProperty(ref _isFilterOn, value, nameof(IsFilterOnConfig), nameof(IsFilterOnMeasured));
        }

        [MeasuredParameter(Alias = Components.ParameterNames.IsFilterOn)]
        public bool IsFilterOnMeasured
        {
            get => _isFilterOn;
        }
        
        /// <summary>
        /// Calibration aliases are string literals rather than ParameterNames constants; the
        /// numeric suffix 1..4 maps to the letters A..D.
        /// </summary>
        [AssignedParameter(Alias = "CalibrationA")]
        public float Calibration1C
        {
            get => _calibrationC[0];
            // SetProperty receives a ref to the array element itself, so the array slot is what
            // gets compared and replaced.
            set => SetProperty(ref _calibrationC[0], value);
        }
        
        [MeasuredParameter(Alias = "CalibrationA")]
        public float Calibration1M
        {
            get => _calibrationM[0];
            set => SetProperty(ref _calibrationM[0], value);
        }

        [AssignedParameter(Alias = "CalibrationB")]
        public float Calibration2C
        {
            get => _calibrationC[1];
            set => SetProperty(ref _calibrationC[1], value);
        }

        [MeasuredParameter(Alias = "CalibrationB")]
        public float Calibration2M
        {
            get => _calibrationM[1];
            set => SetProperty(ref _calibrationM[1], value);
        }

        [AssignedParameter(Alias = "CalibrationC")]
        public float Calibration3C
        {
            get => _calibrationC[2];
            set => SetProperty(ref _calibrationC[2], value);
        }

        [MeasuredParameter(Alias = "CalibrationC")]
        public float Calibration3M
        {
            get => _calibrationM[2];
            set => SetProperty(ref _calibrationM[2], value);
        }

        [AssignedParameter(Alias = "CalibrationD")]
        public float Calibration4C
        {
            get => _calibrationC[3];
            set => SetProperty(ref _calibrationC[3], value);
        }

        [MeasuredParameter(Alias = "CalibrationD")]
        public float Calibration4M
        {
            get => _calibrationM[3];
            set => SetProperty(ref _calibrationM[3], value);
        }

        #region Serializing Methods

        /// <summary>
        /// Reads the four coefficients in order 1..4 into the measured side only; unlike the frame
        /// status path, the configured coefficients are left unchanged.
        /// </summary>
        void _DeserializeCalibration(Wrapper wrapper)
        {
            wrapper.AsSingle(() => Calibration1M, v => Calibration1M = v);
            wrapper.AsSingle(() => Calibration2M, v => Calibration2M = v);
            wrapper.AsSingle(() => Calibration3M, v => Calibration3M = v);
            wrapper.AsSingle(() => Calibration4M, v => Calibration4M = v);
        }

        #endregion Serializing Methods

        /// <summary>
        /// Only an AssignedParameter; there is no measured twin. It is written in a set-bandwidth
        /// request and read back from frames 91, 38 and 19.
        /// </summary>
        [AssignedParameter(Alias = Components.ParameterNames.BandWidth)]
        public int BandWidth
        {
            get => _bandWidth;
            set => SetProperty(ref _bandWidth, value);
        }

        [AssignedParameter(Alias = Components.ParameterNames.MarkInput)]
        public int MarkInputConfig
        {
            get => _markInputConfig;
            set => SetProperty(ref _markInputConfig, value);
        }

        [MeasuredParameter(Alias = Components.ParameterNames.MarkInput)]
        public int MarkInputMeasured
        {
            get => _markInputMeasured;
            set => SetProperty(ref _markInputMeasured, value);
        }

        [AssignedParameter(Alias = Components.ParameterNames.StartInput)]
        public int StartInputConfig
        {
            get => _startInputConfig;
            set => SetProperty(ref _startInputConfig, value);
        }

        [MeasuredParameter(Alias = Components.ParameterNames.StartInput)]
        public int StartInputMeasured
        {
            get => _startInputMeasured;
            set => SetProperty(ref _startInputMeasured, value);
        }

        [AssignedParameter(Alias = Components.ParameterNames.ReadyInput)]
        public int ReadyInputConfig
        {
            get => _readyInputConfig;
            set => SetProperty(ref _readyInputConfig, value);
        }

        [MeasuredParameter(Alias = Components.ParameterNames.ReadyInput)]
        public int ReadyInputMeasured
        {
            get => _readyInputMeasured;
            set => SetProperty(ref _readyInputMeasured, value);
        }

        [AssignedParameter(Alias = Components.ParameterNames.MarkOutput)]
        public int MarkOutputConfig
        {
            get => _markOutputConfig;
            set => SetProperty(ref _markOutputConfig, value);
        }

        [MeasuredParameter(Alias = Components.ParameterNames.MarkOutput)]
        public int MarkOutputMeasured
        {
            get => _markOutputMeasured;
            set => SetProperty(ref _markOutputMeasured, value);
        }

        [AssignedParameter(Alias = Components.ParameterNames.StartOutput)]
        public int StartOutputConfig
        {
            get => _startOutputConfig;
            set => SetProperty(ref _startOutputConfig, value);
        }

        [MeasuredParameter(Alias = Components.ParameterNames.StartOutput)]
        public int StartOutputMeasured
        {
            get => _startOutputMeasured;
            set => SetProperty(ref _startOutputMeasured, value);
        }

        [AssignedParameter(Alias = Components.ParameterNames.ReadyOutput)]
        public int ReadyOutputConfig
        {
            get => _readyOutputConfig;
            set => SetProperty(ref _readyOutputConfig, value);
        }

        [MeasuredParameter(Alias = Components.ParameterNames.ReadyOutput)]
        public int ReadyOutputMeasured
        {
            get => _readyOutputMeasured;
            set => SetProperty(ref _readyOutputMeasured, value);
        }

        /// <summary>
        /// Only a measured value; nothing copies it to a configured property.
        /// </summary>
        [MeasuredParameter(Alias = Components.ParameterNames.FaultStatus)]
        public int FaultStatus
        {
            get => _faultStatus;
            set => SetProperty(ref _faultStatus, value);
        }

        /// <summary>
        /// Only an assigned value, filled by the fault-switch-state reply.
        /// </summary>
        [AssignedParameter(Alias = Components.ParameterNames.IsFaultOn)]
        public bool IsFaultOn
        {
            get => _isFaultOn;
            set => SetProperty(ref _isFaultOn, value);
        }

        /// <summary>
        /// The fault-switch-state payload is a single value read straight into IsFaultOn.
        /// </summary>
        void _DeserializeFaultSwitch(Wrapper wrapper)
        {
            wrapper.AsSingle(() => IsFaultOn, v => IsFaultOn = v);
        }

        /// <summary>
        /// Read as the final field of code 91 and 38 frames.
        /// </summary>
        [AssignedParameter(Alias = Components.ParameterNames.FirmwareVersion)]
        public float FirmwareVersion
        {
            get => _firmwareVersion;
            set => SetProperty(ref _firmwareVersion, value);
        }

        /// <summary>
        /// Reads two uint values, use time then lamp time, into the measured properties; the
        /// configured twins are left unchanged.
        /// </summary>
        void _DeserializeTungstenLampTimes(Wrapper wrapper)
        {
            wrapper.AsSingle(() => TungstenLampUseTimeMeasured, v => TungstenLampUseTimeMeasured = v);
            wrapper.AsSingle(() => TungstenLampTimeMeasured, v => TungstenLampTimeMeasured = v);
        }

        /// <summary>
        /// Same layout as the tungsten reader: use time first, then lamp time, measured side only.
        /// </summary>
        void _DeserializeDeuteriumLampTimes(Wrapper wrapper)
        {
            wrapper.AsSingle(() => DeuteriumLampUseTimeMeasured, v => DeuteriumLampUseTimeMeasured = v);
            wrapper.AsSingle(() => DeuteriumLampTimeMeasured, v => DeuteriumLampTimeMeasured = v);
        }

        /// <summary>
        /// Returns false with result 0 for negative values, NaN or values above UInt32.MaxValue;
        /// otherwise Convert.ToUInt32 rounds to the nearest integer with ties to even, so 12.5
        /// gives 12 and 13.5 gives 14. The value -0.3 is rejected because it is below zero.
        /// </summary>
        private bool _TryConvertFloatToUInt32(float value, out uint result)
        {
            var success = true;
            result = 0;

            if (value > UInt32.MaxValue || value < 0 || float.IsNaN(value))
                success = false;
            else
                result = Convert.ToUInt32(value);

            return success;
        }


        /// <summary>
        /// Field blocks are gated by code and must be read in stream order: code 91 reads an
        /// absorbance block, fields 1 to 19 and a response time; code 38 reads fields 1 to 19; code
        /// 19 reads only the band width. Each block is consumed sequentially from the reader.
        /// </summary>
        void _DeserializeFrameStatusInfo(ReaderWrapper wrapper, uint code)
        {
            // Count belongs to the base packet and is bumped once per status frame, whatever the
            // code.
            Count++;

            if (code == 91u)
            {
                // The absorbance data sits ahead of the status fields in a code-91 frame, so it
                // must be consumed first or every later field would be read from the wrong offset.
                _device.MeasuredData.FillMwAbsorbance(wrapper);
            }

            if (code == 91u || code == 38u)
            {
                //1
                float tmp = 0f;
                // The lamp time arrives as a float and is read into tmp rather than into the uint
                // property so it can be range-checked before it is stored.
                wrapper.AsSingle<float>(() => DeuteriumLampUseTimeMeasured, v => tmp = v);

                uint tmpUInt32;
                // On success the measured value is stored and then mirrored onto the config. On
                // failure both keep their previous values, while the float has already been
                // consumed so the following fields stay aligned.
                if (_TryConvertFloatToUInt32(tmp, out tmpUInt32))
                {
                    DeuteriumLampUseTimeMeasured = tmpUInt32;
                    DeuteriumLampUseTimeConfig = _deuteriumLampUseTimeMeasured;
                }
                else
                {
                    // The log line carries the code in two-digit hex, the base DataSize and
                    // DataStart, and the raw float that failed conversion.
                    EventsLogger.Error(this, null, $"Error deserialize {nameof(StatusInfoPacket)} (DeuteriumLampUseTime) {code:X2} {DataSize} {DataStart} {tmp}...");
                }

                //2
                wrapper.AsSingle<float>(() => TungstenLampUseTimeMeasured, v => tmp = v);

                if (_TryConvertFloatToUInt32(tmp, out tmpUInt32))
                {
                    TungstenLampUseTimeMeasured = tmpUInt32;
                    TungstenLampUseTimeConfig = _tungstenLampUseTimeMeasured;
                }
                else
                {
                    EventsLogger.Error(this, null, $"Error deserialize {nameof(StatusInfoPacket)} (TungstenLampUseTime) {code:X2} {DataSize} {DataStart} {tmp}...");
                }

                //3
                wrapper.AsSingle<float>(() => DeuteriumLampTimeMeasured, v => tmp = v);

                if (_TryConvertFloatToUInt32(tmp, out tmpUInt32))
                {
                    DeuteriumLampTimeMeasured = tmpUInt32;
                    DeuteriumLampTimeConfig = _deuteriumLampTimeMeasured;
                }
                else
                {
                    EventsLogger.Error(this, null, $"Error deserialize {nameof(StatusInfoPacket)} (DeuteriumLampTime) {code:X2} {DataSize} {DataStart} {tmp}...");
                }
                
                //4
                wrapper.AsSingle<float>(() => TungstenLampTimeMeasured, v => tmp = v);

                if (_TryConvertFloatToUInt32(tmp, out tmpUInt32))
                {
                    TungstenLampTimeMeasured = tmpUInt32;
                    TungstenLampTimeConfig = _tungstenLampTimeMeasured;
                }
                else
                {
                    EventsLogger.Error(this, null, $"Error deserialize {nameof(StatusInfoPacket)} (TungstenLampTime) {code:X2} {DataSize} {DataStart} {tmp}...");
                }

                //5
                wrapper.AsSingle(() => IsDeuteriumLampOnMeasured, v => IsDeuteriumLampOnMeasured = v);
                // Each lamp state is mirrored onto its config right after it is read, so the
                // assigned side follows the device.
                IsDeuteriumLampOnConfig = IsDeuteriumLampOnMeasured;

                //6
                wrapper.AsSingle(() => IsTungstenLampOnMeasured, v => IsTungstenLampOnMeasured = v);
                IsTungstenLampOnConfig = IsTungstenLampOnMeasured;

                //7
                wrapper.AsSingle(() => Calibration1M, v => Calibration1M = v);
                // Calibration coefficients 7 to 10 are read into the measured side and copied onto
                // the config, unlike _DeserializeCalibration, which leaves the config untouched.
                Calibration1C = Calibration1M;
                //8
                wrapper.AsSingle(() => Calibration2M, v => Calibration2M = v);
                Calibration2C = Calibration2M;
                //9
                wrapper.AsSingle(() => Calibration3M, v => Calibration3M = v);
                Calibration3C = Calibration3M;
                //10
                wrapper.AsSingle(() => Calibration4M, v => Calibration4M = v);
                Calibration4C = Calibration4M;
            }
            // Band width is the one field that all three frame codes carry; for code 19 it is the
            // whole payload.
            if (code == 91u || code == 38u || code == 19u)
            {

                //11
                wrapper.AsSingle(() => BandWidth, v => BandWidth = v);
            }
            if (code == 91u || code == 38u)
            {
                //12
                wrapper.AsSingle(() => MarkInputMeasured, v => MarkInputMeasured = v);
                // The six input and output levels follow the same read-then-mirror pattern as the
                // lamp states.
                MarkInputConfig = MarkInputMeasured;
                //13
                wrapper.AsSingle(() => StartInputMeasured, v => StartInputMeasured = v);
                StartInputConfig = StartInputMeasured;
                //14
                wrapper.AsSingle(() => ReadyInputMeasured, v => ReadyInputMeasured = v);
                ReadyInputConfig = ReadyInputMeasured;
                //15
                wrapper.AsSingle(() => MarkOutputMeasured, v => MarkOutputMeasured = v);
                MarkOutputConfig = MarkOutputMeasured;
                //16
                wrapper.AsSingle(() => StartOutputMeasured, v => StartOutputMeasured = v);
                StartOutputConfig = StartOutputMeasured;
                //17
                wrapper.AsSingle(() => ReadyOutputMeasured, v => ReadyOutputMeasured = v);
                ReadyOutputConfig = ReadyOutputMeasured;
                //18
                wrapper.AsSingle(() => FaultStatus, v => FaultStatus = v);
                //19
                wrapper.AsSingle(() => FirmwareVersion, v => FirmwareVersion = v);
            }
            // The response time closes a code-91 frame and is kept only in the private field.
            if (code == 91u)
            {
                //20
                wrapper.AsSingle(() => _responseTime, v => _responseTime = v);
            }
        }

        #endregion Properties

        #region Serializing Methods

        /// <summary>
        /// The code comes through the explicit IPacket interface. Codes not listed read nothing
        /// beyond the base header. Lamp on/off codes carry no payload and set only the measured
        /// state, while shutter/filter codes set the config, which the measured getter shares.
        /// </summary>
        void _Deserialize(ReaderWrapper wrapper)
        {
            var code = ((IPacket)this).Code;
            switch (code)
            {
                case FramePayloadsEnums.Codes.GPCPacket_DeuteriumLampTime:
                    _DeserializeDeuteriumLampTimes(wrapper);
                    break;
                case FramePayloadsEnums.Codes.GPCPacket_TungstenLampTime:
                    _DeserializeTungstenLampTimes(wrapper);
                    break;
                case FramePayloadsEnums.Codes.GPCPacket_DeuteriumOn:
                    IsDeuteriumLampOnMeasured = true;
                    break;
                case FramePayloadsEnums.Codes.GPCPacket_DeuteriumOff:
                    IsDeuteriumLampOnMeasured = false;
                    break;
                case FramePayloadsEnums.Codes.GPCPacket_TungstenOn:
                    IsTungstenLampOnMeasured = true;
                    break;
                case FramePayloadsEnums.Codes.GPCPacket_TungstenOff:
                    IsTungstenLampOnMeasured = false;
                    break;
                case FramePayloadsEnums.Codes.GPCPacket_CalibrationCoeffsRead:
                    _DeserializeCalibration(wrapper);
                    break;
                case FramePayloadsEnums.Codes.GPCPacket_ShutterOn:
                    IsShutterOnConfig = true;
                    break;
                case FramePayloadsEnums.Codes.GPCPacket_ShutterOff:
                    IsShutterOnConfig = false;
                    break;
                case FramePayloadsEnums.Codes.GPCPacket_FilterOn:
                    IsFilterOnConfig = true;
                    break;
                case FramePayloadsEnums.Codes.GPCPacket_FilterOff:
                    IsFilterOnConfig = false;
                    break;
                // The three numeric codes share one reader; the code is passed along so it can
                // choose which field blocks exist.
                case 91u:
                case 38u:
                case 19u:
                    _DeserializeFrameStatusInfo(wrapper, code);
                    break;
                case FramePayloadsEnums.Codes.GPCPacket_FaultSwitchState:
                    _DeserializeFaultSwitch(wrapper);
                    break;
            }
        }

        /// <summary>
        /// The header is written first, then the band width only for a set-bandwidth request, then
        /// zero padding up to a fixed packet size of 824 bytes. For example, a writer at position
        /// 20 after the header and band width gets 804 bytes of padding.
        /// </summary>
        void _Serialize(WriterWrapper wrapper)
        {

            var code = ((IPacket)this).Code;

            //I. Серилизуем общее для всех фреймов поля
            base.Serialize(wrapper);

            if (FramePayloadsEnums.Codes.GPCPacket_Mon_SetBandwidth == code)
                wrapper.AsSingle(() => BandWidth, v => BandWidth = v);

            //III. Дополняем до размера пакета  
            var padSize = (int)(824L - wrapper.Position);
            // The padding is a fresh zero-filled array; the setter is a no-op because nothing is
            // read back when writing.
            wrapper.AsBytes(padSize, () => new byte[padSize], v => { });
        }

        /// <summary>
        /// For a writer the base header is skipped here because _Serialize writes it itself before
        /// the payload; for any other wrapper the header is handled here first, so _Deserialize
        /// starts right after it.
        /// </summary>
        public override void Serialize(Wrapper wrapper)
        {
            // проброс на базовый класс 
            if (!(wrapper is WriterWrapper))
                base.Serialize(wrapper);

            // сериализация полей по типу об
            if (wrapper is ReaderWrapper readerWrapper)
                _Deserialize(readerWrapper);

            if (wrapper is WriterWrapper writerWrapper)
                _Serialize(writerWrapper);
        }

        #endregion Serializing Methods

        #region NonService Methods

        /// <summary>
        /// Builds a code-91 status packet; the second base argument is 0 here and 1 for the
        /// band-width request.
        /// </summary>
        public StatusInfoPacket(Instrument device)
            : base(91u,0,"StatusInfoPacket")
        {
            _device = device;
        }

        /// <summary>
        /// Builds a set-bandwidth request; the width is stored in the field directly, bypassing
        /// SetProperty, and _Serialize later writes it after the header.
        /// </summary>
        public StatusInfoPacket(Instrument device, int bandWidth)
            : base(FramePayloadsEnums.Codes.GPCPacket_Mon_SetBandwidth, 1, "StatusInfoPacket")
        {
            _device = device;
            _bandWidth = bandWidth;
        }

        #endregion NonService Methods
    }
}
