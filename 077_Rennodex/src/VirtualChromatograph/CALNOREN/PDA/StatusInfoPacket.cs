/*
 * Models a detector status packet built on HeaderPacket. When reading, the base header runs first,
 * and the packet Code then decides which payload fields come from the wrapper. These fields are
 * read in a fixed order that matches their layout on the wire. Most values are Config/Measured
 * pairs sharing one alias, and status frames copy each measured value into its Config twin
 * straight after reading it. When writing, only code 0x13 emits a payload (the band width), and
 * every written packet is zero-padded so the writer ends at position 824.
 */
using System;
using System.Runtime.CompilerServices;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;
using Rennodex.Panel.HPLC.Calnoren.PDA;

namespace Rennodex.VirtualChromatograph.CALNOREN.PDA;

/// <summary>
/// Each Config/Measured property pair carries the same alias on its AssignedParameter and
/// MeasuredParameter attributes, and every setter goes through the inherited SetProperty.
/// </summary>
internal class StatusInfoPacket : HeaderPacket
{
    /// <summary>
    /// The owning instrument, used only to hand the reader to its measured data when a 0x5B frame
    /// arrives.
    /// </summary>
    private Instrument _device;

    /// <summary>
    /// The four lamp time pairs arrive on the wire as floats. They are stored as uint only after a
    /// checked conversion, and they keep their old value when that conversion fails.
    /// </summary>
    private uint _deuteriumLampUseTimeConfig;
        
    private uint _deuteriumLampUseTimeMeasured;

    private uint _tungstenLampUseTimeConfig;
        
    private uint _tungstenLampUseTimeMeasured;

    private uint _deuteriumLampTimeConfig;

    private uint _deuteriumLampTimeMeasured;

    private uint _tungstenLampTimeConfig;

    private uint _tungstenLampTimeMeasured;

    private bool _isDeuteriumLampOnConfig;

    private bool _isDeuteriumLampOnMeasured;

    private bool _isTungstenLampOnConfig;

    private bool _isTungstenLampOnMeasured;

    /// <summary>
    /// One backing field serves both IsShutterOnConfig and IsShutterOnMeasured, so setting the
    /// config also changes what is reported as measured.
    /// </summary>
    private bool _isShutterOn;
    /// <summary>
    /// Shared the same way by IsFilterOnConfig and IsFilterOnMeasured.
    /// </summary>
    private bool _isFilterOn;

    /// <summary>
    /// Assigned calibration coefficients: index 0 to 3 back Calibration1C to Calibration4C, aliased
    /// CalibrationA to CalibrationD.
    /// </summary>
    private readonly float[] _calibrationC = new float[4];

    /// <summary>
    /// Measured calibration coefficients, indexed the same way as the assigned array.
    /// </summary>
    private readonly float[] _calibrationM = new float[4];

    private int _bandWidth;

    private int _markInputConfig;

    private int _markInputMeasured;

    private int _startInputConfig;

    private int _startInputMeasured;

    private int _readyInputConfig;

    private int _readyInputMeasured;

    private int _markOutputConfig;

    private int _markOutputMeasured;

    private int _startOutputConfig;

    private int _startOutputMeasured;

    private int _readyOutputConfig;

    private int _readyOutputMeasured;

    /// <summary>
    /// Read only from 0x26 and 0x5B frames, and it has no Config twin.
    /// </summary>
    private int _faultStatus;

    /// <summary>
    /// Set only by packets with code 0x58.
    /// </summary>
    private bool _isFaultOn;

    private float _firmwareVersion;

    /// <summary>
    /// Read only from 0x5B frames, as the last field, and no property exposes it.
    /// </summary>
    private float _responseTime;

    [AssignedParameter(Alias = "DeuteriumLampUseTime")]
    public uint DeuteriumLampUseTimeConfig
    {
        get => _deuteriumLampUseTimeConfig;
        set => SetProperty(ref _deuteriumLampUseTimeConfig, value);
    }

    [MeasuredParameter(Alias = "DeuteriumLampUseTime")]
    public uint DeuteriumLampUseTimeMeasured
    {
        get => _deuteriumLampUseTimeMeasured;
        set => SetProperty(ref _deuteriumLampUseTimeMeasured, value);
    }

    [AssignedParameter(Alias = "TungstenLampUseTime")]
    public uint TungstenLampUseTimeConfig
    {
        get => _tungstenLampUseTimeConfig;
        set => SetProperty(ref _tungstenLampUseTimeConfig, value);
    }

    [MeasuredParameter(Alias = "TungstenLampUseTime")]
    public uint TungstenLampUseTimeMeasured
    {
        get => _tungstenLampUseTimeMeasured;
        set => SetProperty(ref _tungstenLampUseTimeMeasured, value);
    }

    [AssignedParameter(Alias = "DeuteriumLampTime")]
    public uint DeuteriumLampTimeConfig
    {
        get => _deuteriumLampTimeConfig;
        set => SetProperty(ref _deuteriumLampTimeConfig, value);
    }

    [MeasuredParameter(Alias = "DeuteriumLampTime")]
    public uint DeuteriumLampTimeMeasured
    {
        get => _deuteriumLampTimeMeasured;
        set => SetProperty(ref _deuteriumLampTimeMeasured, value);
    }

    [AssignedParameter(Alias = "TungstenLampTime")]
    public uint TungstenLampTimeConfig
    {
        get => _tungstenLampTimeConfig;
        set => SetProperty(ref _tungstenLampTimeConfig, value);
    }

    [MeasuredParameter(Alias = "TungstenLampTime")]
    public uint TungstenLampTimeMeasured
    {
        get => _tungstenLampTimeMeasured;
        set => SetProperty(ref _tungstenLampTimeMeasured, value);
    }
        
    [AssignedParameter(Alias = "IsDeuteriumLampOn")]
    public bool IsDeuteriumLampOnConfig
    {
        get => _isDeuteriumLampOnConfig;
        set => SetProperty(ref _isDeuteriumLampOnConfig, value);
    }
    
    [MeasuredParameter(Alias = "IsDeuteriumLampOn")]
    public bool IsDeuteriumLampOnMeasured
    {
        get => _isDeuteriumLampOnMeasured;
        set => SetProperty(ref _isDeuteriumLampOnMeasured, value);
    }

    [AssignedParameter(Alias = "IsTungstenLampOn")]
    public bool IsTungstenLampOnConfig
    {
        get => _isTungstenLampOnConfig;
        set => SetProperty(ref _isTungstenLampOnConfig, value);
    }
    
    [MeasuredParameter(Alias = "IsTungstenLampOn")]
    public bool IsTungstenLampOnMeasured
    {
        get => _isTungstenLampOnMeasured;
        set => SetProperty( ref _isTungstenLampOnMeasured, value);
    }

    [AssignedParameter(Alias = "IsShutterOn")]
    public bool IsShutterOnConfig
    {
        get => _isShutterOn;
        // Both property names are passed because IsShutterOnMeasured has no setter of its own and
        // reads this same field.
        set => SetProperty(ref _isShutterOn, value, "IsShutterOnConfig", "IsShutterOnMeasured");
    }

    [MeasuredParameter(Alias = "IsShutterOn")]
    public bool IsShutterOnMeasured => _isShutterOn;

    [AssignedParameter(Alias = "IsFilterOn")]
    public bool IsFilterOnConfig
    {
        get => _isFilterOn;
        set => SetProperty(ref _isFilterOn, value, "IsFilterOnConfig", "IsFilterOnMeasured");
    }

    [MeasuredParameter(Alias = "IsFilterOn")]
    public bool IsFilterOnMeasured => _isFilterOn;

    [AssignedParameter(Alias = "CalibrationA")]
    public float Calibration1C
    {
        get => _calibrationC[0];
        // SetProperty gets a ref to the array element itself, so the slot in _calibrationC is
        // updated in place.
        set => SetProperty(ref _calibrationC[0], value);
    }
    
    [MeasuredParameter(Alias = "CalibrationA")]
    public float Calibration1M
    {
        get => _calibrationM[0];
        set => SetProperty( ref _calibrationM[0], value);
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
        set => SetProperty( ref _calibrationM[1], value);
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
        set => SetProperty( ref _calibrationM[2], value);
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
        set => SetProperty( ref _calibrationM[3], value);
    }

    /// <summary>
    /// Assigned only. It is read from 0x13, 0x26 and 0x5B frames, and it is the one value
    /// _Serialize writes for code 0x13.
    /// </summary>
    [AssignedParameter(Alias = "BandWidth")]
    public int BandWidth
    {
        get => _bandWidth;
        set => SetProperty(ref _bandWidth, value);
    }

    [AssignedParameter(Alias = "MarkInput")]
    public int MarkInputConfig
    {
        get => _markInputConfig;
        set => SetProperty(ref _markInputConfig, value);
    }

    [MeasuredParameter(Alias = "MarkInput")]
    public int MarkInputMeasured
    {
        get => _markInputMeasured;
        set => SetProperty(ref _markInputMeasured, value);
    }

    [AssignedParameter(Alias = "StartInput")]
    public int StartInputConfig
    {
        get => _startInputConfig;
        set => SetProperty(ref _startInputConfig, value);
    }

    [MeasuredParameter(Alias = "StartInput")]
    public int StartInputMeasured
    {
        get => _startInputMeasured;
        set => SetProperty(ref _startInputMeasured, value);
    }

    [AssignedParameter(Alias = "ReadyInput")]
    public int ReadyInputConfig
    {
        get => _readyInputConfig;
        set => SetProperty(ref _readyInputConfig, value);
    }

    [MeasuredParameter(Alias = "ReadyInput")]
    public int ReadyInputMeasured
    {
        get => _readyInputMeasured;
        set => SetProperty(ref _readyInputMeasured, value);
    }

    [AssignedParameter(Alias = "MarkOutput")]
    public int MarkOutputConfig
    {
        get => _markOutputConfig;
        set => SetProperty(ref _markOutputConfig, value);
    }

    [MeasuredParameter(Alias = "MarkOutput")]
    public int MarkOutputMeasured
    {
        get => _markOutputMeasured;
        set => SetProperty(ref _markOutputMeasured, value);
    }

    [AssignedParameter(Alias = "StartOutput")]
    public int StartOutputConfig
    {
        get => _startOutputConfig;
        set => SetProperty(ref _startOutputConfig, value);
    }

    [MeasuredParameter(Alias = "StartOutput")]
    public int StartOutputMeasured
    {
        get => _startOutputMeasured;
        set => SetProperty(ref _startOutputMeasured, value);
    }

    [AssignedParameter(Alias = "ReadyOutput")]
    public int ReadyOutputConfig
    {
        get => _readyOutputConfig;
        set => SetProperty(ref _readyOutputConfig, value);
    }

    [MeasuredParameter(Alias = "ReadyOutput")]
    public int ReadyOutputMeasured
    {
        get => _readyOutputMeasured;
        set => SetProperty(ref _readyOutputMeasured, value);
    }

    /// <summary>
    /// Measured only; frames fill it but never copy it into any Config value.
    /// </summary>
    [MeasuredParameter(Alias = "FaultStatus")]
    public int FaultStatus
    {
        get => _faultStatus;
        set => SetProperty(ref _faultStatus, value);
    }

    [AssignedParameter(Alias = "IsFaultOn")]
    public bool IsFaultOn
    {
        get => _isFaultOn;
        set => SetProperty(ref _isFaultOn, value);
    }

    [AssignedParameter(Alias = "FirmwareVersion")]
    public float FirmwareVersion
    {
        get => _firmwareVersion;
        set => SetProperty(ref _firmwareVersion, value);
    }

    #region Structure
    /// <summary>
    /// Handles code 0x27. It reads the four measured coefficients in order A to D, and unlike the
    /// status frame it does not copy them into the Config values.
    /// </summary>
    private void _DeserializeCalibration(Wrapper wrapper)
    {
        wrapper.AsSingle(() => Calibration1M, v => Calibration1M = v);
        wrapper.AsSingle(() => Calibration2M, v => Calibration2M = v);
        wrapper.AsSingle(() => Calibration3M, v => Calibration3M = v);
        wrapper.AsSingle(() => Calibration4M, v => Calibration4M = v);
    }

    private void _DeserializeFrameStatusInfo(ReaderWrapper wrapper, uint code)
    {
        // Incremented once per status frame, whatever its code, before anything is read.
        Count++;

        // Only 0x5B frames carry this block, and it comes first: the measured data receives the
        // reader before the lamp times, so anything it consumes lies ahead of them.
        if (91 == code)
        {
            _device.MeasuredData.FillMwAbsorbance(wrapper);
        }

        // Frames 0x26 and 0x5B share this group: four lamp times, two lamp flags, then four
        // calibration values. Changing the order of these reads would misassign every later field.
        if (0x5B == code ||           // 91
            0x26 == code)             // 38
        {
            float tmp = 0.0f;
            // The float goes into tmp rather than straight into the property, so a value that
            // fails conversion never overwrites the stored time.
            wrapper.AsSingle(() => (float)DeuteriumLampUseTimeMeasured, v => tmp = v);

            if (_TryConvertFloatToUInt32(tmp, out var uInt))
            {
                DeuteriumLampUseTimeMeasured = uInt;
                // Config is copied from the backing field only after a successful conversion, so
                // on failure both sides keep their previous values.
                DeuteriumLampUseTimeConfig = _deuteriumLampUseTimeMeasured;
            }
            else
            {
                // The log line carries the code in hex, DataSize, DataStart and the raw float,
                // which is enough to find the bad value in the frame.
                EventsLogger.Error(this, null, $"Error deserialize StatusInfoPacket (DeuteriumLampUseTime) {code:X2} {DataSize} {DataStart} {tmp}...");
            }

            wrapper.AsSingle(() => (float)TungstenLampUseTimeMeasured, v => tmp = v);
            if (_TryConvertFloatToUInt32(tmp, out uInt))
            {
                 TungstenLampUseTimeMeasured = uInt;
                 TungstenLampUseTimeConfig = _tungstenLampUseTimeMeasured;
            }
            else
            {
                EventsLogger.Error(this, null, $"Error deserialize StatusInfoPacket (TungstenLampUseTime) {code:X2} {DataSize} {DataStart} {tmp}...");
            }

            wrapper.AsSingle(() => (float)DeuteriumLampTimeMeasured, v => tmp = v);

            if (_TryConvertFloatToUInt32(tmp, out uInt))
            {
                DeuteriumLampTimeMeasured = uInt;
                DeuteriumLampTimeConfig = _deuteriumLampTimeMeasured;
            }
            else
            {
                EventsLogger.Error(this, null, $"Error deserialize StatusInfoPacket (DeuteriumLampTime) {code:X2} {DataSize} {DataStart} {tmp}...");
            }

            wrapper.AsSingle(() => (float)TungstenLampTimeMeasured, v => tmp = v);

            if (_TryConvertFloatToUInt32(tmp, out uInt))
            {
                TungstenLampTimeMeasured = uInt;
                TungstenLampTimeConfig = _tungstenLampTimeMeasured;
            }
            else
            {
                EventsLogger.Error(this, null, $"Error deserialize StatusInfoPacket (TungstenLampTime) {code:X2} {DataSize} {DataStart} {tmp}...");
            }

            wrapper.AsSingle(() => IsDeuteriumLampOnMeasured, v => IsDeuteriumLampOnMeasured = v);
            // The Config flag mirrors the one just read, so both sides agree after every full
            // frame.
            IsDeuteriumLampOnConfig = IsDeuteriumLampOnMeasured;

            wrapper.AsSingle(() => IsTungstenLampOnMeasured, v => IsTungstenLampOnMeasured = v);
            IsTungstenLampOnConfig = IsTungstenLampOnMeasured;

            // Калибровка
            wrapper.AsSingle(() => Calibration1M, v => Calibration1M = v);
            // Each calibration value is mirrored right after its own read, so the Config values
            // match the frame as soon as the group ends.
            Calibration1C = Calibration1M;
            wrapper.AsSingle(() => Calibration2M, v => Calibration2M = v);
            Calibration2C = Calibration2M;
            wrapper.AsSingle(() => Calibration3M, v => Calibration3M = v);
            Calibration3C = Calibration3M;
            wrapper.AsSingle(() => Calibration4M, v => Calibration4M = v);
            Calibration4C = Calibration4M;
        }

        // BandWidth is the only payload field of a 0x13 frame. In 0x26 and 0x5B frames it follows
        // the calibration group.
        if (0x5B == code ||           // 91
            0x26 == code ||           // 38
            0x13 == code)             // 19
        {
            wrapper.AsSingle(() => BandWidth, v => BandWidth = v);
        }

        // Each of the six mark, start and ready input and output values is read and then mirrored
        // into its Config twin. FaultStatus and FirmwareVersion follow with no mirroring.
        if (0x5B == code ||           // 91
            0x26 == code)             // 38
        {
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

            wrapper.AsSingle(() => FaultStatus, v => FaultStatus = v);
            wrapper.AsSingle(() => FirmwareVersion, v => FirmwareVersion = v);
        }        

        // Only 0x5B frames carry this trailing value, and it is kept only in the private field.
        if (0x5B == code)             // 91
        {
            // Вычитаемое время отклика
            wrapper.AsSingle(() => _responseTime, v => _responseTime = v);
        }
    }

    /// <summary>
    /// Returns false with result 0 for NaN, for negatives and for values above uint.MaxValue,
    /// infinities included. Otherwise Convert.ToUInt32 rounds to the nearest integer with halves
    /// going to even: 3.7 gives 4, 12.5 gives 12 and 13.5 gives 14. A value such as -0.3 is
    /// rejected instead of rounded to 0.
    /// </summary>
    private bool _TryConvertFloatToUInt32(float value, out uint result)
    {
        bool retVal = true;
        result = 0;
        if (value > uint.MaxValue || value < uint.MinValue || float.IsNaN(value))
        {
            retVal = false;
        }
        else
        {
            result = Convert.ToUInt32(value);
        }

        return retVal;
    }

    /// <summary>
    /// Handles code 0x3D. It reads use time then lamp time into the Measured properties only,
    /// without the float check used by status frames.
    /// </summary>
    private void _DeserializeTungstenLampTimes(Wrapper wrapper)
    {
        wrapper.AsSingle(() => TungstenLampUseTimeMeasured, v => TungstenLampUseTimeMeasured = v);
        wrapper.AsSingle(() => TungstenLampTimeMeasured, v => TungstenLampTimeMeasured = v);
    }

    /// <summary>
    /// Handles code 0x2C in the same order as the tungsten method: use time then lamp time, into
    /// Measured only.
    /// </summary>
    private void _DeserializeDeuteriumLampTimes(Wrapper wrapper)
    {
        wrapper.AsSingle(() => DeuteriumLampUseTimeMeasured, v => DeuteriumLampUseTimeMeasured = v);
        wrapper.AsSingle(() => DeuteriumLampTimeMeasured, v => DeuteriumLampTimeMeasured = v);
    }

    /// <summary>
    /// Handles code 0x58; this is the only path that sets IsFaultOn.
    /// </summary>
    private void _DeserializeFaultSwitch(Wrapper wrapper)
    {
        wrapper.AsSingle(() => IsFaultOn, v => IsFaultOn = v);
    }

    #endregion

    #region Serialize Overload
    /// <summary>
    /// The base runs first so the header is handled before any payload. The wrapper's runtime type
    /// picks the direction, and a wrapper that is neither a ReaderWrapper nor a WriterWrapper gets
    /// only the header.
    /// </summary>
    public override void Serialize(Wrapper wrapper)
    {
        base.Serialize(wrapper);

        if (wrapper is ReaderWrapper readerWrapper)
        {
            _Deserialize(readerWrapper);
        }
        if (wrapper is WriterWrapper writerWrapper)
        {
            _Serialize(writerWrapper);
        }
    }

    /// <summary>
    /// Codes 0x0B to 0x12 read nothing from the wrapper and only flip a flag. The shutter and
    /// filter codes set the Config property, which is also what Measured reports, while the lamp
    /// codes set only the Measured flag and leave Config as it was. A code not listed here reads
    /// nothing after the header.
    /// </summary>
    private void _Deserialize(ReaderWrapper wrapper)
    {
        switch (((IPacket) this).Code)
        {
            case 0x0B:
            {
                IsShutterOnConfig = true;
                break;
            }
            case 0x0C:
            {
                IsShutterOnConfig = false;
                break;
            }
            case 0x0D:
            {
                IsFilterOnConfig = true;
                break;
            }
            case 0x0E:
            {
                IsFilterOnConfig = false;
                break;
            }
            case 0x0F:
            {
                IsDeuteriumLampOnMeasured = true;
                break;
            }
            case 0x10:
            {
                IsDeuteriumLampOnMeasured = false;
                break;
            }
            case 0x11:
            {
                IsTungstenLampOnMeasured = true;
                break;
            }
            case 0x12:
            {
                IsTungstenLampOnMeasured = false;
                break;
            }
            case 0x13:
            case 0x26:
            case 0x5B:
            {
                // These three codes share one method, which tests the code again for each field
                // group to decide which parts of the layout are present.
                _DeserializeFrameStatusInfo(wrapper, ((IPacket) this).Code);
                break;
            }
            case 0x2C:
            {
                _DeserializeDeuteriumLampTimes(wrapper);
                break;
            }
            case 0x3D:
            {
                _DeserializeTungstenLampTimes(wrapper);
                break;
            }
            case 0x27:
            {
                _DeserializeCalibration(wrapper);
                break;
            }
            case 0x58:
            {
                _DeserializeFaultSwitch(wrapper);
                break;
            }
        }
    }

    /// <summary>
    /// Serialize has already written the header before calling this method, so only the payload
    /// and the padding follow.
    /// </summary>
    private void _Serialize(WriterWrapper wrapper)
    {
        // Only code 0x13 writes a payload. Every other code writes just the header and the
        // padding.
        var code = ((IPacket) this).Code;
        switch (code)
        {
            case 0x13:
            {
                wrapper.AsSingle(() => BandWidth, v => BandWidth = v);
                break;
            }
        }

        // Pads so the writer reaches position 824. For example, if the writer stands at 24 after
        // the payload, then padSize is 800 and 800 zero bytes follow.
        var padSize = (int) (824L - wrapper.Position);
        // The getter supplies a fresh zero-filled array of the needed length, and the setter does
        // nothing because this path only writes.
        wrapper.AsBytes(padSize, () => new byte[padSize], (_) => { });
    }
    #endregion

    /// <summary>
    /// Creates a packet with code 0x5B. Its band width and every other value stay at their defaults
    /// until a frame is read into it.
    /// </summary>
    public StatusInfoPacket(Instrument device) : base(0x5B, 0, "StatusInfoPacket")
    {
        _device = device;
    }

    /// <summary>
    /// Creates a packet with code 0x13 that carries the given band width. The field is assigned
    /// directly, bypassing SetProperty, and _Serialize writes it as the only payload value.
    /// </summary>
    public StatusInfoPacket(Instrument device, int bandWidth) : base(0x13, 1, "StatusInfoPacket")
    {
        _device = device;
        _bandWidth = bandWidth;
    }
}
