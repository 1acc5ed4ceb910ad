/*
 * Builds, sends and receives the device settings packet for twenty command codes, where each code
 * picks a fixed set of fields in a fixed wire order. Most settings are held twice: an assigned (C)
 * value that callers edit and a measured (M) value, which is the only one the serializer touches.
 * Before a write, C is copied into M for the groups the code covers. After a read, M is copied
 * back into C for the same groups. Serialize writes the base header, then the fields the code
 * selects through paired getter and setter delegates, then pads the packet out to position 824.
 */
using System;
using System.Linq;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.Panel.HPLC.Calnoren.PDA
{
    /// <summary>
    /// Values live in private arrays and are exposed through properties that call SetProperty. What
    /// goes on the wire is set only by the delegate pairs listed in _Serialize, not by the
    /// properties. Adding a property therefore changes nothing that is sent or read until a
    /// matching AsSingle call is added there.
    /// </summary>
    public class ParametersPacket : HeaderPacket
    {
        /// <summary>
        /// The wire carries this enum's ordinal, not the rate. _GetSamplingFrequency sends
        /// (int)value as a float, so Freq50Hz goes out as 0 and Freq0_05Hz as 9. Reordering or
        /// inserting members changes what the device receives. _ToDouble gives the rate in hertz.
        /// </summary>
        public enum SamplingFreq
        {
            Freq50Hz, Freq25Hz, Freq10Hz, Freq5Hz, Freq2Hz, Freq1Hz, Freq0_5Hz, Freq0_2Hz, Freq0_1Hz, Freq0_05Hz
        }

        /// <summary>
        /// Sent as its ordinal inside a float (Average 0, RC 1, Bessel 2) and read back with
        /// Convert.ToInt32, so the member order is part of the wire format.
        /// </summary>
        public enum FilterType
        {
            Average, RC, Bessel
        }

        /// <summary>
        /// Every member but WriteAll gets its own code in the constructor; WriteAll leaves the packet
        /// at code 41 with a count of 45.
        /// </summary>
        public enum Mode { ReadAll, WriteAll, ReadMWaves, WriteMWaves, ReadSw1, WriteSw1, ReadSw2, WriteSw2, ReadDa1, WriteDa1, ReadDa2, WriteDa2 }

        /// <summary>
        /// Two integers that only travel in the full packets 40 and 41, right after the
        /// analog-output fields. No property exposes them, so a full write sends whatever the
        /// instance holds: zero for a new one, or the values a previous full read stored.
        /// </summary>
        private readonly int[] _nWz = new int[2];

        /// <summary>
        /// Each field group appears under two codes. The Mode reads use 40, 72 and 66 to 69. The
        /// Mode writes and the value-taking constructors use 41, 57, 51 to 56, 58 and 82. The
        /// remaining codes 70, 71, 73 and 81 pair with 55, 56, 58 and 82. A code outside this list
        /// makes _Serialize return at once, so only the header and the padding are transferred.
        /// </summary>
        private readonly byte[] _allowedPackets = new[] {(byte)40, (byte)41, (byte)72, (byte)57, (byte)66, (byte)51, (byte)67, (byte)52, (byte)68, (byte)53, (byte)69, (byte)54, (byte)70, (byte)55, (byte)81, (byte)82, (byte)73, (byte)58, (byte)71, (byte)56};

        /// <summary>
        /// Index 0 backs the properties ending in 1 or I, and index 1 those ending in 2 or II; the
        /// same holds for every two-element array below. M is what is sent and received; C is what
        /// callers assign.
        /// </summary>
        private readonly float[] _thresholdM = new float[2];
        private readonly float[] _thresholdC = new float[2];

        #region Sw1, Sw2

        /// <summary>
        /// These arrays, together with the thresholds above, make up the seven values a switch
        /// packet (51/66 or 52/67) carries for one switch. The full packet carries both switches
        /// interleaved field by field: threshold 1, threshold 2, peak width 1, peak width 2, and so
        /// on.
        /// </summary>
        private readonly int[] _nPeakWidthM = new int[2];
        private readonly int[] _nPeakWidthC = new int[2];

        private readonly int[] _nSwOutC = new int[2];
        private readonly int[] _nSwOutM = new int[2];

        private readonly int[] _nSwChC = new int[2];
        private readonly int[] _nSwChM = new int[2];

        private readonly float[] _fStartDelayM = new float[2];
        private readonly float[] _fStartDelayC = new float[2];

        private readonly float[] _fStopDelayM = new float[2];
        private readonly float[] _fStopDelayC = new float[2];

        private readonly float[] _fPulseWidthC = new float[2];
        private readonly float[] _fPulseWidthM = new float[2];

        #endregion

        #region Da1, Da2

        /// <summary>
        /// The four per-output values carried by packets 53/68 and 54/69. In the full packet they
        /// follow the fourteen switch values, again interleaved as output 1 then output 2 for each
        /// field.
        /// </summary>
        private readonly int[] _nDWaveC = new int[2];
        private readonly int[] _nDWaveM = new int[2];

        private readonly float[] _fChScaleC = new float[2];
        private readonly float[] _fChScaleM = new float[2];

        private readonly float[] _fChOffsetC = new float[2];
        private readonly float[] _fChOffsetM = new float[2];

        private readonly int[] _nChPlotTypeC = new int[2];
        private readonly int[] _nChPlotTypeM = new int[2];

        #endregion

        /// <summary>
        /// The eight wavelengths: index 0 for WaveLength1 through index 7 for WaveLength8, sent in
        /// that order by codes 72, 57, 40 and 41.
        /// </summary>
        private readonly int[] _nMWaveM = new int[8];
        private readonly int[] _nMWaveC = new int[8];

        /// <summary>
        /// Filter and response time have no measured copy. Reads through codes 70, 71 or the full
        /// packet store into them directly through their properties.
        /// </summary>
        private FilterType _filter;
        private float _fResponseTime;

        /// <summary>
        /// _samplingFreq travels with codes 40, 41, 73 and 58. The three ints after it have no
        /// property and travel only in 40 and 41, in this declared order.
        /// </summary>
        private SamplingFreq _samplingFreq;
        private int _nReference;
        private int _nCompDrift;
        private int _nRefWl;

        /// <summary>
        /// The six flags carried by codes 81 and 82 and by the full packet. In the full packet
        /// _fDriftMax sits between StartChart and MarkerChart, so the wire order differs from the
        /// declaration order here.
        /// </summary>
        private bool _mkZero;
        private bool _stZero;
        private bool _stChart;
        private float _fDriftMax;
        private bool _mkChart;
        private bool _mkLamp;
        private bool _rdyLampOff;

        /// <summary>
        /// Builds a full read: code 40, 45 fields. The sampling frequency starts at Freq1Hz rather
        /// than the enum default Freq50Hz, so Freq reports 1 before anything is received.
        /// </summary>
        public ParametersPacket() : base(40, 45, nameof(ParametersPacket))
        {
            _samplingFreq = SamplingFreq.Freq1Hz;
        }

        /// <summary>
        /// Builds a marker write under code 82. Its six fields are exactly these flags, sent in
        /// this parameter order: MarkerZero, StartZero, StartChart, MarkerChart, MarkerLamp,
        /// ReadyLampOff.
        /// </summary>
        public ParametersPacket(bool markerZero, bool startZero, bool startChart, bool markerChart, bool markerLamp, bool readyLampOff) : base(82, 6, nameof(ParametersPacket))
        {
            _mkZero = markerZero;
            _stZero = startZero;
            _stChart = startChart;
            _mkChart = markerChart;
            _mkLamp = markerLamp;
            _rdyLampOff = readyLampOff;
        }

        /// <summary>
        /// Single-field write of the filter under code 56, sent as the enum ordinal in a float.
        /// </summary>
        public ParametersPacket(FilterType filter) : base(56, 1, nameof(ParametersPacket))
        {
            _filter = filter;
        }

        /// <summary>
        /// Single-field write of the sampling frequency under code 58, sent as its ordinal; for
        /// example, Freq10Hz goes out as 2.
        /// </summary>
        public ParametersPacket(SamplingFreq freq) : base(58, 1, nameof(ParametersPacket))
        {
            _samplingFreq = freq;
        }

        /// <summary>
        /// Single-field write of the response time under code 55; the float goes out as given.
        /// </summary>
        public ParametersPacket(float responseTime) : base(55, 1, nameof(ParametersPacket))
        {
            _fResponseTime = responseTime;
        }

        /// <summary>
        /// Starts as a full write (41, count 45), and Init then replaces code and count for the
        /// reads and the partial writes. The counts match the fields each branch sends: 8
        /// wavelengths, 7 switch fields and 4 analog-output fields. Only the C values are copied from outer.
        /// _BeforeSerialize moves them into the M fields when the packet is written, so there is no
        /// need to fill M here. A null outer sends whatever defaults these arrays hold, which is
        /// zero for new arrays.
        /// </summary>
        public ParametersPacket(Mode mode, ParametersPacket outer = null) : base(41, 45, nameof(ParametersPacket))
        {
            switch (mode)
            {
                // Read modes copy nothing from outer. The device's answer fills the M fields
                // during Serialize, and _AfterDeserialize then mirrors them into C.
                case Mode.ReadAll:
                    Init(40, 45, nameof(ParametersPacket));
                    break;
                case Mode.ReadMWaves:
                    Init(72, 8, nameof(ParametersPacket));
                    break;
                case Mode.ReadSw1:
                    Init(66, 7, nameof(ParametersPacket));
                    break;
                case Mode.ReadSw2:
                    Init(67, 7, nameof(ParametersPacket));
                    break;
                case Mode.ReadDa1:
                    Init(68, 4, nameof(ParametersPacket));
                    break;
                case Mode.ReadDa2:
                    Init(69, 4, nameof(ParametersPacket));
                    break;
                // Wavelength n of outer lands at index n-1 of the C array. At Serialize time
                // _BeforeSerialize sees code 57 and copies all eight into _nMWaveM, which is what
                // gets written.
                case Mode.WriteMWaves:
                    Init(57, 8, nameof(ParametersPacket));
                    if (outer != null)
                    {
                        _nMWaveC[0] = outer.WaveLength1C;
                        _nMWaveC[1] = outer.WaveLength2C;
                        _nMWaveC[2] = outer.WaveLength3C;
                        _nMWaveC[3] = outer.WaveLength4C;
                        _nMWaveC[4] = outer.WaveLength5C;
                        _nMWaveC[5] = outer.WaveLength6C;
                        _nMWaveC[6] = outer.WaveLength7C;
                        _nMWaveC[7] = outer.WaveLength8C;
                    }
                    break;
                // Fills index 0 of each switch array, the slot code 51 sends. Index 1 keeps its
                // default, and code 51 does not send it.
                case Mode.WriteSw1:
                    Init(51, 7, nameof(ParametersPacket));
                    if (outer != null)
                    {
                        _thresholdC[0] = outer.Threshold1C;
                        _nPeakWidthC[0] = outer.ThresholdPeakWidth1C;
                        _fStartDelayC[0] = outer.StartDelay1C;
                        _fStopDelayC[0] = outer.StopDelay1C;
                        _fPulseWidthC[0] = outer.PulseWidth1C;
                        _nSwChC[0] = outer.DARefChannel1C;
                        _nSwOutC[0] = outer.OutType1C;
                    }
                    break;
                // Same as switch 1, but fills index 1, the slot code 52 sends.
                case Mode.WriteSw2:
                    Init(52, 7, nameof(ParametersPacket));
                    if (outer != null)
                    {
                        _thresholdC[1] = outer.Threshold2C;
                        _nPeakWidthC[1] = outer.ThresholdPeakWidth2C;
                        _fStartDelayC[1] = outer.StartDelay2C;
                        _fStopDelayC[1] = outer.StopDelay2C;
                        _fPulseWidthC[1] = outer.PulseWidth2C;
                        _nSwChC[1] = outer.DARefChannel2C;
                        _nSwOutC[1] = outer.OutType2C;
                    }
                    break;
                // Fills index 0 of the four analog-output arrays, the slot code 53 sends.
                case Mode.WriteDa1:
                    Init(53, 4, nameof(ParametersPacket));
                    if (outer != null)
                    {
                        _nDWaveC[0] = outer.DAIWaveLengthC;
                        _fChScaleC[0] = outer.DAIScaleC;
                        _fChOffsetC[0] = outer.DAIOffsetC;
                        _nChPlotTypeC[0] = outer.DAIPlotTypeC;
                    }
                    break;
                case Mode.WriteDa2:
                    Init(54, 4, nameof(ParametersPacket));
                    if (outer != null)
                    {
                        _nDWaveC[1] = outer.DAIIWaveLengthC;
                        _fChScaleC[1] = outer.DAIIScaleC;
                        _fChOffsetC[1] = outer.DAIIOffsetC;
                        _nChPlotTypeC[1] = outer.DAIIPlotTypeC;
                    }
                    break;
            }
        }

        #region Properties

        /// <summary>
        /// Each setting is exposed as a C and an M property over the same array slot. Both carry
        /// the same Alias and differ only in the attribute: AssignedParameter for C,
        /// MeasuredParameter for M.
        /// </summary>
        [AssignedParameter(Alias = "ThresholdI")]
        public float Threshold1C
        {
            get => _thresholdC[0];
            set => SetProperty(ref _thresholdC[0], value);
        }

        /// <summary>
        /// M setters are what the serialization delegates call while reading, so SetProperty runs
        /// once for each received value before _AfterDeserialize copies it into C.
        /// </summary>
        [MeasuredParameter(Alias = "ThresholdI")]
        public float Threshold1M
        {
            get => _thresholdM[0];
            set => SetProperty(ref _thresholdM[0], value);
        }

        [AssignedParameter(Alias = "ThresholdPeakWidthI")]
        public int ThresholdPeakWidth1C
        {
            get => _nPeakWidthC[0];
            set => SetProperty(ref _nPeakWidthC[0], value);
        }

        [MeasuredParameter(Alias = "ThresholdPeakWidthI")]
        public int ThresholdPeakWidth1M
        {
            get => _nPeakWidthM[0];
            set => SetProperty(ref _nPeakWidthM[0], value);
        }

        [AssignedParameter(Alias = "OutTypeI")]
        public int OutType1C
        {
            get => _nSwOutC[0];
            set => SetProperty(ref _nSwOutC[0], value);
        }

        [MeasuredParameter(Alias = "OutTypeI")]
        public int OutType1M
        {
            get => _nSwOutM[0];
            set => SetProperty(ref _nSwOutM[0], value);
        }

        [AssignedParameter(Alias = "DARefChannelI")]
        public int DARefChannel1C
        {
            get => _nSwChC[0];
            set => SetProperty(ref _nSwChC[0], value);
        }

        [MeasuredParameter(Alias = "DARefChannelI")]
        public int DARefChannel1M
        {
            get => _nSwChM[0];
            set => SetProperty(ref _nSwChM[0], value);
        }

        [AssignedParameter(Alias = "ThresholdII")]
        public float Threshold2C
        {
            get => _thresholdC[1];
            set => SetProperty(ref _thresholdC[1], value);
        }

        [MeasuredParameter(Alias = "ThresholdII")]
        public float Threshold2M
        {
            get => _thresholdM[1];
            set => SetProperty(ref _thresholdM[1], value);
        }

        [AssignedParameter(Alias = "ThresholdPeakWidthII")]
        public int ThresholdPeakWidth2C
        {
            get => _nPeakWidthC[1];
            set => SetProperty(ref _nPeakWidthC[1], value);
        }

        [MeasuredParameter(Alias = "ThresholdPeakWidthII")]
        public int ThresholdPeakWidth2M
        {
            get => _nPeakWidthM[1];
            set => SetProperty(ref _nPeakWidthM[1], value);
        }

        [AssignedParameter(Alias = "OutTypeII")]
        public int OutType2C
        {
            get => _nSwOutC[1];
            set => SetProperty(ref _nSwOutC[1], value);
        }

        [MeasuredParameter(Alias = "OutTypeII")]
        public int OutType2M
        {
            get => _nSwOutM[1];
            set => SetProperty(ref _nSwOutM[1], value);
        }

        [AssignedParameter(Alias = "DARefChannelII")]
        public int DARefChannel2C
        {
            get => _nSwChC[1];
            set => SetProperty(ref _nSwChC[1], value);
        }

        [MeasuredParameter(Alias = "DARefChannelII")]
        public int DARefChannel2M
        {
            get => _nSwChM[1];
            set => SetProperty(ref _nSwChM[1], value);
        }

        [AssignedParameter(Alias = "StartDelayI")]
        public float StartDelay1C
        {
            get => _fStartDelayC[0];
            set => SetProperty(ref _fStartDelayC[0], value);
        }

        [MeasuredParameter(Alias = "StartDelayI")]
        public float StartDelay1M
        {
            get => _fStartDelayM[0];
            set => SetProperty(ref _fStartDelayM[0], value);
        }

        [AssignedParameter(Alias = "StartDelayII")]
        public float StartDelay2C
        {
            get => _fStartDelayC[1];
            set => SetProperty(ref _fStartDelayC[1], value);
        }

        [MeasuredParameter(Alias = "StartDelayII")]
        public float StartDelay2M
        {
            get => _fStartDelayM[1];
            set => SetProperty(ref _fStartDelayM[1], value);
        }

        [AssignedParameter(Alias = "StopDelayI")]
        public float StopDelay1C
        {
            get => _fStopDelayC[0];
            set => SetProperty(ref _fStopDelayC[0], value);
        }

        [MeasuredParameter(Alias = "StopDelayI")]
        public float StopDelay1M
        {
            get => _fStopDelayM[0];
            set => SetProperty(ref _fStopDelayM[0], value);
        }

        [AssignedParameter(Alias = "StopDelayII")]
        public float StopDelay2C
        {
            get => _fStopDelayC[1];
            set => SetProperty(ref _fStopDelayC[1], value);
        }

        [MeasuredParameter(Alias = "StopDelayII")]
        public float StopDelay2M
        {
            get => _fStopDelayM[1];
            set => SetProperty(ref _fStopDelayM[1], value);
        }

        [AssignedParameter(Alias = "PulseWidthI")]
        public float PulseWidth1C
        {
            get => _fPulseWidthC[0];
            set => SetProperty(ref _fPulseWidthC[0], value);
        }

        [MeasuredParameter(Alias = "PulseWidthI")]
        public float PulseWidth1M
        {
            get => _fPulseWidthM[0];
            set => SetProperty(ref _fPulseWidthM[0], value);
        }

        [AssignedParameter(Alias = "PulseWidthII")]
        public float PulseWidth2C
        {
            get => _fPulseWidthC[1];
            set => SetProperty(ref _fPulseWidthC[1], value);
        }

        [MeasuredParameter(Alias = "PulseWidthII")]
        public float PulseWidth2M
        {
            get => _fPulseWidthM[1];
            set => SetProperty(ref _fPulseWidthM[1], value);
        }

        /// <summary>
        /// DAI properties use index 0 and DAII properties index 1 of the analog-output arrays.
        /// </summary>
        [AssignedParameter(Alias = "DAIWaveLength")]
        public int DAIWaveLengthC
        {
            get => _nDWaveC[0];
            set => SetProperty(ref _nDWaveC[0], value);
        }

        [MeasuredParameter(Alias = "DAIWaveLength")]
        public int DAIWaveLengthM
        {
            get => _nDWaveM[0];
            set => SetProperty(ref _nDWaveM[0], value);
        }

        [AssignedParameter(Alias = "DAIIWaveLength")]
        public int DAIIWaveLengthC
        {
            get => _nDWaveC[1];
            set => SetProperty(ref _nDWaveC[1], value);
        }

        [MeasuredParameter(Alias = "DAIIWaveLength")]
        public int DAIIWaveLengthM
        {
            get => _nDWaveM[1];
            set => SetProperty(ref _nDWaveM[1], value);
        }

        [AssignedParameter(Alias = "DAIScale")]
        public float DAIScaleC
        {
            get => _fChScaleC[0];
            set => SetProperty(ref _fChScaleC[0], value);
        }

        [MeasuredParameter(Alias = "DAIScale")]
        public float DAIScaleM
        {
            get => _fChScaleM[0];
            set => SetProperty(ref _fChScaleM[0], value);
        }

        [AssignedParameter(Alias = "DAIIScale")]
        public float DAIIScaleC
        {
            get => _fChScaleC[1];
            set => SetProperty(ref _fChScaleC[1], value);
        }

        [MeasuredParameter(Alias = "DAIIScale")]
        public float DAIIScaleM
        {
            get => _fChScaleM[1];
            set => SetProperty(ref _fChScaleM[1], value);
        }

        [AssignedParameter(Alias = "DAIOffset")]
        public float DAIOffsetC
        {
            get => _fChOffsetC[0];
            set => SetProperty(ref _fChOffsetC[0], value);
        }

        [MeasuredParameter(Alias = "DAIOffset")]
        public float DAIOffsetM
        {
            get => _fChOffsetM[0];
            set => SetProperty(ref _fChOffsetM[0], value);
        }

        [AssignedParameter(Alias = "DAIIOffset")]
        public float DAIIOffsetC
        {
            get => _fChOffsetC[1];
            set => SetProperty(ref _fChOffsetC[1], value);
        }

        [MeasuredParameter(Alias = "DAIIOffset")]
        public float DAIIOffsetM
        {
            get => _fChOffsetM[1];
            set => SetProperty(ref _fChOffsetM[1], value);
        }

        [AssignedParameter(Alias = "DAIPlotType")]
        public int DAIPlotTypeC
        {
            get => _nChPlotTypeC[0];
            set => SetProperty(ref _nChPlotTypeC[0], value);
        }

        [MeasuredParameter(Alias = "DAIPlotType")]
        public int DAIPlotTypeM
        {
            get => _nChPlotTypeM[0];
            set => SetProperty(ref _nChPlotTypeM[0], value);
        }

        [AssignedParameter(Alias = "DAIIPlotType")]
        public int DAIIPlotTypeC
        {
            get => _nChPlotTypeC[1];
            set => SetProperty(ref _nChPlotTypeC[1], value);
        }

        [MeasuredParameter(Alias = "DAIIPlotType")]
        public int DAIIPlotTypeM
        {
            get => _nChPlotTypeM[1];
            set => SetProperty(ref _nChPlotTypeM[1], value);
        }

        /// <summary>
        /// WaveLengthN maps to index N-1; for example, WaveLength1C is _nMWaveC[0] and WaveLength8M
        /// is _nMWaveM[7].
        /// </summary>
        [AssignedParameter(Alias = "WaveLengthI")]
        public int WaveLength1C
        {
            get => _nMWaveC[0];
            set => SetProperty(ref _nMWaveC[0], value);
        }

        [MeasuredParameter(Alias = "WaveLengthI")]
        public int WaveLength1M
        {
            get => _nMWaveM[0];
            set => SetProperty(ref _nMWaveM[0], value);
        }

        [AssignedParameter(Alias = "WaveLengthII")]
        public int WaveLength2C
        {
            get => _nMWaveC[1];
            set => SetProperty(ref _nMWaveC[1], value);
        }

        [MeasuredParameter(Alias = "WaveLengthII")]
        public int WaveLength2M
        {
            get => _nMWaveM[1];
            set => SetProperty(ref _nMWaveM[1], value);
        }

        [AssignedParameter(Alias = "WaveLengthIII")]
        public int WaveLength3C
        {
            get => _nMWaveC[2];
            set => SetProperty(ref _nMWaveC[2], value);
        }

        [MeasuredParameter(Alias = "WaveLengthIII")]
        public int WaveLength3M
        {
            get => _nMWaveM[2];
            set => SetProperty(ref _nMWaveM[2], value);
        }

        [AssignedParameter(Alias = "WaveLengthIV")]
        public int WaveLength4C
        {
            get => _nMWaveC[3];
            set => SetProperty(ref _nMWaveC[3], value);
        }

        [MeasuredParameter(Alias = "WaveLengthIV")]
        public int WaveLength4M
        {
            get => _nMWaveM[3];
            set => SetProperty(ref _nMWaveM[3], value);
        }

        [AssignedParameter(Alias = "WaveLengthV")]
        public int WaveLength5C
        {
            get => _nMWaveC[4];
            set => SetProperty(ref _nMWaveC[4], value);
        }

        [MeasuredParameter(Alias = "WaveLengthV")]
        public int WaveLength5M
        {
            get => _nMWaveM[4];
            set => SetProperty(ref _nMWaveM[4], value);
        }

        [AssignedParameter(Alias = "WaveLengthVI")]
        public int WaveLength6C
        {
            get => _nMWaveC[5];
            set => SetProperty(ref _nMWaveC[5], value);
        }

        [MeasuredParameter(Alias = "WaveLengthVI")]
        public int WaveLength6M
        {
            get => _nMWaveM[5];
            set => SetProperty(ref _nMWaveM[5], value);
        }

        [AssignedParameter(Alias = "WaveLengthVII")]
        public int WaveLength7C
        {
            get => _nMWaveC[6];
            set => SetProperty(ref _nMWaveC[6], value);
        }

        [MeasuredParameter(Alias = "WaveLengthVII")]
        public int WaveLength7M
        {
            get => _nMWaveM[6];
            set => SetProperty(ref _nMWaveM[6], value);
        }

        [AssignedParameter(Alias = "WaveLengthVIII")]
        public int WaveLength8C
        {
            get => _nMWaveC[7];
            set => SetProperty(ref _nMWaveC[7], value);
        }

        [MeasuredParameter(Alias = "WaveLengthVIII")]
        public int WaveLength8M
        {
            get => _nMWaveM[7];
            set => SetProperty(ref _nMWaveM[7], value);
        }

        /// <summary>
        /// Filter, ResponseTime and the flags below have only an assigned form. The same field
        /// holds both what callers set and what a read stores.
        /// </summary>
        [AssignedParameter(Alias="Filter")]
        public FilterType Filter
        {
            get => _filter;
            set => SetProperty(ref _filter, value);
        }

        [AssignedParameter(Alias="ResponseTime")]
        public float ResponseTime
        {
            get => _fResponseTime;
            set => SetProperty(ref _fResponseTime, value);
        }

        /// <summary>
        /// Read-only and recomputed on every get from the enum through _ToDouble; for example,
        /// Freq0_2Hz gives 0.2.
        /// </summary>
        [AssignedParameter(Alias = "Freq")]
        public double Freq => _ToDouble(_samplingFreq);

        [AssignedParameter(Alias="SamplingFrequency")]
        public SamplingFreq SamplingFrequency
        {
            get => _samplingFreq;
            set
            {
                // Freq is computed from this field, so it is named next to SamplingFrequency in
                // the SetProperty call.
                SetProperty(ref _samplingFreq, value, nameof(SamplingFrequency), "Freq");
            }
        }

        /// <summary>
        /// The delegates used by codes 40, 41, 81 and 82 read and write these flag properties, so a
        /// read goes through SetProperty for each flag.
        /// </summary>
        [AssignedParameter(Alias="MarkerZero")]
        public bool MarkerZero
        {
            get => _mkZero;
            set => SetProperty(ref _mkZero, value);
        }

        [AssignedParameter(Alias="StartZero")]
        public bool StartZero
        {
            get => _stZero;
            set => SetProperty(ref _stZero, value);
        }

        [AssignedParameter(Alias="StartChart")]
        public bool StartChart
        {
            get => _stChart;
            set => SetProperty(ref _stChart, value);
        }

        [AssignedParameter(Alias="MarkerChart")]
        public bool MarkerChart
        {
            get => _mkChart;
            set => SetProperty(ref _mkChart, value);
        }

        [AssignedParameter(Alias="MarkerLamp")]
        public bool MarkerLamp
        {
            get => _mkLamp;
            set => SetProperty(ref _mkLamp, value);
        }

        [AssignedParameter(Alias="ReadyLampOff")]
        public bool ReadyLampOff
        {
            get => _rdyLampOff;
            set => SetProperty(ref _rdyLampOff, value);
        }

        #endregion

        /// <summary>
        /// Runs only when writing. For the groups the code sends, it copies each C value into its M
        /// twin, because the wire reads only M. Code 41 copies every group. A partial write copies
        /// only its own group; for example, code 53 touches just the four DAI values, and M values
        /// of other groups stay as they were. The five M-backed groups and their write codes are
        /// 51, 52, 53, 54 and 57.
        /// </summary>
        private void _BeforeSerialize(WriterWrapper writerWrapper)
        {
            var code = ((IPacket) this).Code;

            if (41 == code || 51 == code)
            {
                Threshold1M = Threshold1C;
                ThresholdPeakWidth1M = ThresholdPeakWidth1C;
                StartDelay1M = StartDelay1C;
                StopDelay1M = StopDelay1C;
                PulseWidth1M = PulseWidth1C;
                DARefChannel1M = DARefChannel1C;
                OutType1M = OutType1C;
            }

            if (41 == code || 52 == code)
            {
                Threshold2M = Threshold2C;
                ThresholdPeakWidth2M = ThresholdPeakWidth2C;
                StartDelay2M = StartDelay2C;
                StopDelay2M = StopDelay2C;
                PulseWidth2M = PulseWidth2C;
                DARefChannel2M = DARefChannel2C;
                OutType2M = OutType2C;
            }

            if (41 == code || 53 == code)
            {
                DAIWaveLengthM = DAIWaveLengthC;
                DAIScaleM = DAIScaleC;
                DAIOffsetM = DAIOffsetC;
                DAIPlotTypeM = DAIPlotTypeC;
            }

            if (41 == code || 54 == code)
            {
                DAIIWaveLengthM = DAIIWaveLengthC;
                DAIIScaleM = DAIIScaleC;
                DAIIOffsetM = DAIIOffsetC;
                DAIIPlotTypeM = DAIIPlotTypeC;
            }

            // Wavelengths go with code 57 alone and with the full write 41. In 41 they follow the
            // analog-output, _nWz, response time and filter fields.
            if (41 == code || 57 == code)
            {
                WaveLength1M = WaveLength1C;
                WaveLength2M = WaveLength2C;
                WaveLength3M = WaveLength3C;
                WaveLength4M = WaveLength4C;
                WaveLength5M = WaveLength5C;
                WaveLength6M = WaveLength6C;
                WaveLength7M = WaveLength7C;
                WaveLength8M = WaveLength8C;
            }
        }

        /// <summary>
        /// Runs after a read has filled the M fields, and copies M into C for the groups the code
        /// carried so that both forms hold the received values. Code 40 copies all five groups;
        /// each partial read copies only its own, for example 66 the seven switch 1 values. Codes
        /// 70, 71, 73 and 81 match no branch, because their values were stored directly through
        /// properties that have no M form.
        /// </summary>
        private void _AfterDeserialize(ReaderWrapper readerWrapper)
        {
            uint code = ((IPacket) this).Code;
            // Adds one to the header Count on every read, before the copies; a Count of 45 going
            // in leaves as 46.
            ++Count;

            if (40 == code || 66 == code)
            {
                Threshold1C = Threshold1M;
                ThresholdPeakWidth1C = ThresholdPeakWidth1M;
                StartDelay1C = StartDelay1M;
                StopDelay1C = StopDelay1M;
                PulseWidth1C = PulseWidth1M;
                DARefChannel1C = DARefChannel1M;
                OutType1C = OutType1M;
            }

            if (40 == code || 67 == code)
            {
                Threshold2C = Threshold2M;
                ThresholdPeakWidth2C = ThresholdPeakWidth2M;
                StartDelay2C = StartDelay2M;
                StopDelay2C = StopDelay2M;
                PulseWidth2C = PulseWidth2M;
                DARefChannel2C = DARefChannel2M;
                OutType2C = OutType2M;
            }

            if (40 == code || 68 == code)
            {
                DAIWaveLengthC = DAIWaveLengthM;
                DAIScaleC = DAIScaleM;
                DAIOffsetC = DAIOffsetM;
                DAIPlotTypeC = DAIPlotTypeM;
            }

            if (40 == code || 69 == code)
            {
                DAIIWaveLengthC = DAIIWaveLengthM;
                DAIIScaleC = DAIIScaleM;
                DAIIOffsetC = DAIIOffsetM;
                DAIIPlotTypeC = DAIIPlotTypeM;
            }

            if (40 == code || 72 == code)
            {
                WaveLength1C = WaveLength1M;
                WaveLength2C = WaveLength2M;
                WaveLength3C = WaveLength3M;
                WaveLength4C = WaveLength4M;
                WaveLength5C = WaveLength5M;
                WaveLength6C = WaveLength6M;
                WaveLength7C = WaveLength7M;
                WaveLength8C = WaveLength8M;
            }
        }

        /// <summary>
        /// Maps the enum to its rate in hertz. An integer outside the declared members can reach
        /// the enum through the cast in _SetSamplingFrequency, for example 12. Such values fall to
        /// the default branch and report 1.
        /// </summary>
        private static double _ToDouble(SamplingFreq freq)
        {
            switch (freq)
            {
                case SamplingFreq.Freq0_05Hz:
                    return 0.05;
                case SamplingFreq.Freq0_1Hz:
                    return 0.1;
                case SamplingFreq.Freq0_2Hz:
                    return 0.2;
                case SamplingFreq.Freq0_5Hz:
                    return 0.5;
                case SamplingFreq.Freq1Hz:
                    return 1;
                case SamplingFreq.Freq2Hz:
                    return 2;
                case SamplingFreq.Freq5Hz:
                    return 5;
                case SamplingFreq.Freq10Hz:
                    return 10;
                case SamplingFreq.Freq25Hz:
                    return 25;
                case SamplingFreq.Freq50Hz:
                    return 50;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Handles both directions with one sequence of AsSingle calls, one per field. Each call
        /// gets a getter, used when writing, and a setter, used when reading. The order of the
        /// calls is the wire order. Steps: reject unknown codes, copy C into M when writing, run
        /// every block whose condition matches the code, then copy M into C when reading.
        /// </summary>
        private void _Serialize(Wrapper wrapper)
        {
            // Narrowed to a byte to compare against the byte list of allowed codes.
            var code = (byte) ((IPacket) this).Code;
            // No fields for an unknown code; Serialize still pads the packet to 824.
            if (!_allowedPackets.Contains(code))
                return;
            // The C-to-M copy runs before any field is emitted, so the getters below already see
            // the assigned values.
            var writerWrapper = wrapper as WriterWrapper;
            if (writerWrapper != null)
                _BeforeSerialize(writerWrapper);

            // Full packets start with 26 fields: the 14 switch values, the 8 analog-output values,
            // the two _nWz ints, response time and filter. The later blocks add the rest: 26, plus
            // 8 wavelengths, plus the frequency, plus 3 ints, plus 3 flags, plus the drift value,
            // plus 3 flags, gives the 45 the full constructors declare.
            if (40 == code || 41 == code)
            {
                wrapper.AsSingle(_GetAllThreshold1M, _SetAllThreshold1M);
                wrapper.AsSingle(_GetAllThreshold2M, _SetAllThreshold2M);
                wrapper.AsSingle(_GetAllPeakWidth1M, _SetAllPeakWidth1M);
                wrapper.AsSingle(_GetAllPeakWidth2M, _SetAllPeakWidth2M);
                wrapper.AsSingle(_GetAllStartDelay1M, _SetAllStartDelay1M);
                wrapper.AsSingle(_GetAllStartDelay2M, _SetAllStartDelay2M);
                wrapper.AsSingle(_GetAllStopDelay1M, _SetAllStopDelay1M);
                wrapper.AsSingle(_GetAllStopDelay2M, _SetAllStopDelay2M);
                wrapper.AsSingle(_GetAllPulseWidth1M, _SetAllPulseWidth1M);
                wrapper.AsSingle(_GetAllPulseWidth2M, _SetAllPulseWidth2M);
                wrapper.AsSingle(_GetAllRefChannel1M, _SetAllRefChannel1M);
                wrapper.AsSingle(_GetAllRefChannel2M, _SetAllRefChannel2M);
                wrapper.AsSingle(_GetAllOutType1M, _SetAllOutType1M);
                wrapper.AsSingle(_GetAllOutType2M, _SetAllOutType2M);
                wrapper.AsSingle(_GetAllDAIWaveLengthM, _SetAllDAIWaveLengthM);
                wrapper.AsSingle(_GetAllDAIIWaveLengthM, _SetAllDAIIWaveLengthM);
                wrapper.AsSingle(_GetAllDAIScaleM, _SetAllDAIScaleM);
                wrapper.AsSingle(_GetAllDAIIScaleM, _SetAllDAIIScaleM);
                wrapper.AsSingle(_GetAllDAIOffsetM, _SetAllDAIOffsetM);
                wrapper.AsSingle(_GetAllDAIIOffsetM, _SetAllDAIIOffsetM);
                wrapper.AsSingle(_GetAllDAIPlotTypeM, _SetAllDAIPlotTypeM);
                wrapper.AsSingle(_GetAllDAIIPlotTypeM, _SetAllDAIIPlotTypeM);
                wrapper.AsSingle(_GetWz0, _SetWz0);
                wrapper.AsSingle(_GetWz1, _SetWz1);
                wrapper.AsSingle(_GetAllResponseTime, _SetAllResponseTime);
                // The filter travels here as a float holding its ordinal. Codes 71 and 56 send it
                // from their own block further down instead.
                wrapper.AsSingle(_GetAllFilter, _SetAllFilter);
            }

            // One switch per packet: threshold, peak width, start delay, stop delay, pulse width,
            // reference channel and out type, in the same relative order as the full packet.
            if (66 == code || 51 == code)
            {
                wrapper.AsSingle(_GetSw1Threshold, _SetSw1Threshold);
                wrapper.AsSingle(_GetSw1PeakWidth, _SetSw1PeakWidth);
                wrapper.AsSingle(_GetSw1StartDelay, _SetSw1StartDelay);
                wrapper.AsSingle(_GetSw1StopDelay, _SetSw1StopDelay);
                wrapper.AsSingle(_GetSw1PulseWidth, _SetSw1PulseWidth);
                wrapper.AsSingle(_GetSw1RefChannel, _SetSw1RefChannel);
                wrapper.AsSingle(_GetSw1OutType, _SetSw1OutType);
            }

            if (67 == code || 52 == code)
            {
                wrapper.AsSingle(_GetSw2Threshold, _SetSw2Threshold);
                wrapper.AsSingle(_GetSw2PeakWidth, _SetSw2PeakWidth);
                wrapper.AsSingle(_GetSw2StartDelay, _SetSw2StartDelay);
                wrapper.AsSingle(_GetSw2StopDelay, _SetSw2StopDelay);
                wrapper.AsSingle(_GetSw2PulseWidth, _SetSw2PulseWidth);
                wrapper.AsSingle(_GetSw2RefChannel, _SetSw2RefChannel);
                wrapper.AsSingle(_GetSw2OutType, _SetSw2OutType);
            }

            // One analog output per packet: wavelength, scale, offset and plot type.
            if(68 == code || 53 == code)
            {
                wrapper.AsSingle(_GetDa1WaveLength, _SetDa1WaveLength);
                wrapper.AsSingle(_GetDa1Scale, _SetDa1Scale);
                wrapper.AsSingle(_GetDa1Offset, _SetDa1Offset);
                wrapper.AsSingle(_GetDa1PlotType, _SetDa1PlotType);
            }

            if (69 == code || 54 == code)
            {
                wrapper.AsSingle(_GetDa2WaveLength, _SetDa2WaveLength);
                wrapper.AsSingle(_GetDa2Scale, _SetDa2Scale);
                wrapper.AsSingle(_GetDa2Offset, _SetDa2Offset);
                wrapper.AsSingle(_GetDa2PlotType, _SetDa2PlotType);
            }

            // In 40 and 41 the wavelengths are fields 27 to 34; in 72 and 57 they are the only
            // eight fields.
            if (72 == code || 57 == code || 40 == code || 41 == code)
            {
                wrapper.AsSingle(_GetWaveLength1M, _SetWaveLength1M);
                wrapper.AsSingle(_GetWaveLength2M, _SetWaveLength2M);
                wrapper.AsSingle(_GetWaveLength3M, _SetWaveLength3M);
                wrapper.AsSingle(_GetWaveLength4M, _SetWaveLength4M);
                wrapper.AsSingle(_GetWaveLength5M, _SetWaveLength5M);
                wrapper.AsSingle(_GetWaveLength6M, _SetWaveLength6M);
                wrapper.AsSingle(_GetWaveLength7M, _SetWaveLength7M);
                wrapper.AsSingle(_GetWaveLength8M, _SetWaveLength8M);
            }

            // This block does not match 40 or 41, so the full packet does not send the response
            // time a second time.
            if (70 == code || 55 == code)
            {
                wrapper.AsSingle(_GetResponseTime, _SetResponseTime);
            }

            if (71 == code || 56 == code)
            {
                wrapper.AsSingle(_GetFilter, _SetFilter);
            }

            // The sampling frequency is field 35 of a full packet and the only field of 73 and 58.
            if(40 == code || 41 == code || 73 == code || 58 == code)
            {
                wrapper.AsSingle(_GetSamplingFrequency, _SetSamplingFrequency);
            }

            // Fields 36 to 38 of the full packet. They are stored straight into private fields,
            // with no property.
            if (40 == code || 41 == code)
            {
                wrapper.AsSingle(_GetReference, _SetReference);
                wrapper.AsSingle(_GetCompDrift, _SetCompDrift);
                wrapper.AsSingle(_GetRefWl, _SetRefWl);
            }

            // The flags come in two blocks around the drift value. Because the drift block matches
            // only 40 and 41, codes 81 and 82 get all six flags back to back, while the full
            // packet has _fDriftMax as field 42 between them.
            if (40 == code || 41 == code || 81 == code || 82 == code)
            {
                wrapper.AsSingle(_GetMarkerZero, _SetMarkerZero);
                wrapper.AsSingle(_GetStartZero, _SetStartZero);
                wrapper.AsSingle(_GetStartChart, _SetStartChart);
            }

            if (40 == code || 41 == code)
            {
                wrapper.AsSingle(_GetDriftMax, _SetDriftMax);
            }

            if (40 == code || 41 == code || 81 == code || 82 == code)
            {
                wrapper.AsSingle(_GetMarkerChart, _SetMarkerChart);
                wrapper.AsSingle(_GetMarkerLamp, _SetMarkerLamp);
                wrapper.AsSingle(_GetReadyLampOff, _SetReadyLampOff);
            }

            // After every field has been read, M is copied into C for the groups of this code.
            if (wrapper is ReaderWrapper readerWrapper)
                _AfterDeserialize(readerWrapper);
        }

        /// <summary>
        /// Writes or reads the base header first, then this packet's fields, then padding, so the
        /// packet ends at position 824 of the wrapper whether it was read or written.
        /// </summary>
        public override void Serialize(Wrapper wrapper)
        {
            base.Serialize(wrapper);
            _Serialize(wrapper);

            // Padding is whatever remains up to 824; for example, fields ending at position 300
            // give 524 bytes. On write these are a new zeroed array. On read they are consumed and
            // dropped by the empty setter.
            int padSize = (int) (824 - wrapper.Position);
            wrapper.AsBytes(padSize, () => new byte[padSize], v => { });
        }

        #region GA

        /// <summary>
        /// Delegate pairs handed to AsSingle: each getter returns the value to write and each
        /// setter stores a value read. The All pairs serve the full packets, and the Sw, Da and
        /// WaveLength pairs serve the partial ones. Both kinds go through the same M properties, so
        /// a value lands in the same slot whichever packet carried it.
        /// </summary>
        private float _GetAllThreshold1M()
        {
            return Threshold1M;
        }

        private void _SetAllThreshold1M(float v)
        {
            Threshold1M = v;
        }

        private float _GetAllThreshold2M()
        {
            return Threshold2M;
        }

        private void _SetAllThreshold2M(float v)
        {
            Threshold2M = v;
        }

        private int _GetAllPeakWidth1M()
        {
            return ThresholdPeakWidth1M;
        }

        private void _SetAllPeakWidth1M(int v)
        {
            ThresholdPeakWidth1M = v;
        }

        private int _GetAllPeakWidth2M()
        {
            return ThresholdPeakWidth2M;
        }

        private void _SetAllPeakWidth2M(int v)
        {
            ThresholdPeakWidth2M = v;
        }

        private float _GetAllStartDelay1M()
        {
            return StartDelay1M;
        }

        private void _SetAllStartDelay1M(float v)
        {
            StartDelay1M = v;
        }

        private float _GetAllStartDelay2M()
        {
            return StartDelay2M;
        }

        private void _SetAllStartDelay2M(float v)
        {
            StartDelay2M = v;
        }

        private float _GetAllStopDelay1M()
        {
            return StopDelay1M;
        }

        private void _SetAllStopDelay1M(float v)
        {
            StopDelay1M = v;
        }

        private float _GetAllStopDelay2M()
        {
            return StopDelay2M;
        }

        private void _SetAllStopDelay2M(float v)
        {
            StopDelay2M = v;
        }

        private float _GetAllPulseWidth1M()
        {
            return PulseWidth1M;
        }

        private void _SetAllPulseWidth1M(float v)
        {
            PulseWidth1M = v;
        }

        private float _GetAllPulseWidth2M()
        {
            return PulseWidth2M;
        }

        private void _SetAllPulseWidth2M(float v)
        {
            PulseWidth2M = v;
        }

        private int _GetAllRefChannel1M()
        {
            return DARefChannel1M;
        }

        private void _SetAllRefChannel1M(int v)
        {
            DARefChannel1M = v;
        }

        private int _GetAllRefChannel2M()
        {
            return DARefChannel2M;
        }

        private void _SetAllRefChannel2M(int v)
        {
            DARefChannel2M = v;
        }

        private int _GetAllOutType1M()
        {
            return OutType1M;
        }

        private void _SetAllOutType1M(int v)
        {
            OutType1M = v;
        }

        private int _GetAllOutType2M()
        {
            return OutType2M;
        }

        private void _SetAllOutType2M(int v)
        {
            OutType2M = v;
        }

        private int _GetAllDAIWaveLengthM()
        {
            return DAIWaveLengthM;
        }

        private void _SetAllDAIWaveLengthM(int v)
        {
            DAIWaveLengthM = v;
        }

        private int _GetAllDAIIWaveLengthM()
        {
            return DAIIWaveLengthM;
        }

        private void _SetAllDAIIWaveLengthM(int v)
        {
            DAIIWaveLengthM = v;
        }

        private float _GetAllDAIScaleM()
        {
            return DAIScaleM;
        }

        private void _SetAllDAIScaleM(float v)
        {
            DAIScaleM = v;
        }

        private float _GetAllDAIIScaleM()
        {
            return DAIIScaleM;
        }

        private void _SetAllDAIIScaleM(float v)
        {
            DAIIScaleM = v;
        }

        private float _GetAllDAIOffsetM()
        {
            return DAIOffsetM;
        }

        private void _SetAllDAIOffsetM(float v)
        {
            DAIOffsetM = v;
        }

        private float _GetAllDAIIOffsetM()
        {
            return DAIIOffsetM;
        }

        private void _SetAllDAIIOffsetM(float v)
        {
            DAIIOffsetM = v;
        }

        private int _GetAllDAIPlotTypeM()
        {
            return DAIPlotTypeM;
        }

        private void _SetAllDAIPlotTypeM(int v)
        {
            DAIPlotTypeM = v;
        }

        private int _GetAllDAIIPlotTypeM()
        {
            return DAIIPlotTypeM;
        }

        private void _SetAllDAIIPlotTypeM(int v)
        {
            DAIIPlotTypeM = v;
        }

        /// <summary>
        /// _nWz is reached only through these two pairs, which only the full block calls.
        /// </summary>
        private int _GetWz0()
        {
            return _nWz[0];
        }

        private void _SetWz0(int v)
        {
            _nWz[0] = v;
        }

        private int _GetWz1()
        {
            return _nWz[1];
        }

        private void _SetWz1(int v)
        {
            _nWz[1] = v;
        }

        private float _GetAllResponseTime()
        {
            return ResponseTime;
        }

        private void _SetAllResponseTime(float v)
        {
            ResponseTime = v;
        }

        /// <summary>
        /// Filter is widened to a float for the wire. The setter converts back with
        /// Convert.ToInt32, which rounds to the nearest integer (halves to even), so 1.0 or 1.4
        /// gives RC. The cast accepts any integer, so a value outside 0 to 2 is stored as a
        /// FilterType with no named member.
        /// </summary>
        private float _GetAllFilter()
        {
            return (int) Filter;
        }

        private void _SetAllFilter(float v)
        {
            Filter = (FilterType) Convert.ToInt32(v);
        }

        /// <summary>
        /// The switch 1 pairs reach the same index-0 M properties as the matching All pairs; only
        /// the packet that lists them differs.
        /// </summary>
        private float _GetSw1Threshold()
        {
            return Threshold1M;
        }

        private void _SetSw1Threshold(float v)
        {
            Threshold1M = v;
        }

        private int _GetSw1PeakWidth()
        {
            return ThresholdPeakWidth1M;
        }

        private void _SetSw1PeakWidth(int v)
        {
            ThresholdPeakWidth1M = v;
        }

        private float _GetSw1StartDelay()
        {
            return StartDelay1M;
        }

        private void _SetSw1StartDelay(float v)
        {
            StartDelay1M = v;
        }

        private float _GetSw1StopDelay()
        {
            return StopDelay1M;
        }

        private void _SetSw1StopDelay(float v)
        {
            StopDelay1M = v;
        }

        private float _GetSw1PulseWidth()
        {
            return PulseWidth1M;
        }

        private void _SetSw1PulseWidth(float v)
        {
            PulseWidth1M = v;
        }

        private int _GetSw1RefChannel()
        {
            return DARefChannel1M;
        }

        private void _SetSw1RefChannel(int v)
        {
            DARefChannel1M = v;
        }

        private int _GetSw1OutType()
        {
            return OutType1M;
        }

        private void _SetSw1OutType(int v)
        {
            OutType1M = v;
        }

        /// <summary>
        /// The switch 2 pairs, used by codes 52 and 67, reach the index-1 M properties.
        /// </summary>
        private float _GetSw2Threshold()
        {
            return Threshold2M;
        }

        private void _SetSw2Threshold(float v)
        {
            Threshold2M = v;
        }

        private int _GetSw2PeakWidth()
        {
            return ThresholdPeakWidth2M;
        }

        private void _SetSw2PeakWidth(int v)
        {
            ThresholdPeakWidth2M = v;
        }

        private float _GetSw2StartDelay()
        {
            return StartDelay2M;
        }

        private void _SetSw2StartDelay(float v)
        {
            StartDelay2M = v;
        }

        private float _GetSw2StopDelay()
        {
            return StopDelay2M;
        }

        private void _SetSw2StopDelay(float v)
        {
            StopDelay2M = v;
        }

        private float _GetSw2PulseWidth()
        {
            return PulseWidth2M;
        }

        private void _SetSw2PulseWidth(float v)
        {
            PulseWidth2M = v;
        }

        private int _GetSw2RefChannel()
        {
            return DARefChannel2M;
        }

        private void _SetSw2RefChannel(int v)
        {
            DARefChannel2M = v;
        }

        private int _GetSw2OutType()
        {
            return OutType2M;
        }

        private void _SetSw2OutType(int v)
        {
            OutType2M = v;
        }

        /// <summary>
        /// The Da1 pairs serve codes 53 and 68 through the index-0 analog-output properties; the
        /// Da2 pairs below serve 54 and 69 through index 1.
        /// </summary>
        private int _GetDa1WaveLength()
        {
            return DAIWaveLengthM;
        }

        private void _SetDa1WaveLength(int v)
        {
            DAIWaveLengthM = v;
        }

        private float _GetDa1Scale()
        {
            return DAIScaleM;
        }

        private void _SetDa1Scale(float v)
        {
            DAIScaleM = v;
        }

        private float _GetDa1Offset()
        {
            return DAIOffsetM;
        }

        private void _SetDa1Offset(float v)
        {
            DAIOffsetM = v;
        }

        private int _GetDa1PlotType()
        {
            return DAIPlotTypeM;
        }

        private void _SetDa1PlotType(int v)
        {
            DAIPlotTypeM = v;
        }

        private int _GetDa2WaveLength()
        {
            return DAIIWaveLengthM;
        }

        private void _SetDa2WaveLength(int v)
        {
            DAIIWaveLengthM = v;
        }

        private float _GetDa2Scale()
        {
            return DAIIScaleM;
        }

        private void _SetDa2Scale(float v)
        {
            DAIIScaleM = v;
        }

        private float _GetDa2Offset()
        {
            return DAIIOffsetM;
        }

        private void _SetDa2Offset(float v)
        {
            DAIIOffsetM = v;
        }

        private int _GetDa2PlotType()
        {
            return DAIIPlotTypeM;
        }

        private void _SetDa2PlotType(int v)
        {
            DAIIPlotTypeM = v;
        }

        /// <summary>
        /// Shared by codes 72 and 57 and by the full packets, which list these pairs after their
        /// first block.
        /// </summary>
        private int _GetWaveLength1M()
        {
            return WaveLength1M;
        }

        private void _SetWaveLength1M(int v)
        {
            WaveLength1M = v;
        }

        private int _GetWaveLength2M()
        {
            return WaveLength2M;
        }

        private void _SetWaveLength2M(int v)
        {
            WaveLength2M = v;
        }

        private int _GetWaveLength3M()
        {
            return WaveLength3M;
        }

        private void _SetWaveLength3M(int v)
        {
            WaveLength3M = v;
        }

        private int _GetWaveLength4M()
        {
            return WaveLength4M;
        }

        private void _SetWaveLength4M(int v)
        {
            WaveLength4M = v;
        }

        private int _GetWaveLength5M()
        {
            return WaveLength5M;
        }

        private void _SetWaveLength5M(int v)
        {
            WaveLength5M = v;
        }

        private int _GetWaveLength6M()
        {
            return WaveLength6M;
        }

        private void _SetWaveLength6M(int v)
        {
            WaveLength6M = v;
        }

        private int _GetWaveLength7M()
        {
            return WaveLength7M;
        }

        private void _SetWaveLength7M(int v)
        {
            WaveLength7M = v;
        }

        private int _GetWaveLength8M()
        {
            return WaveLength8M;
        }

        private void _SetWaveLength8M(int v)
        {
            WaveLength8M = v;
        }

        /// <summary>
        /// Used only by codes 70 and 55; the full packet uses the All pair for the same property.
        /// </summary>
        private float _GetResponseTime()
        {
            return ResponseTime;
        }

        private void _SetResponseTime(float v)
        {
            ResponseTime = v;
        }

        /// <summary>
        /// Same float round trip as the All filter pair, used only by codes 71 and 56.
        /// </summary>
        private float _GetFilter()
        {
            return (int) Filter;
        }

        private void _SetFilter(float v)
        {
            Filter = (FilterType) Convert.ToInt32(v);
        }

        /// <summary>
        /// Sends the ordinal as a float; for example, Freq1Hz goes out as 5.0, and reading 5.0
        /// restores Freq1Hz.
        /// </summary>
        private float _GetSamplingFrequency()
        {
            return (int) SamplingFrequency;
        }

        private void _SetSamplingFrequency(float v)
        {
            SamplingFrequency = (SamplingFreq) Convert.ToInt32(v);
            // Freq is derived from the enum, so its change is raised here after each received
            // frequency.
            RaisePropertyChanged("Freq");
        }

        /// <summary>
        /// These three pairs assign the fields directly rather than through a property, so reading
        /// them raises no change notification.
        /// </summary>
        private int _GetReference()
        {
            return _nReference;
        }

        private void _SetReference(int v)
        {
            _nReference = v;
        }

        private int _GetCompDrift()
        {
            return _nCompDrift;
        }

        private void _SetCompDrift(int v)
        {
            _nCompDrift = v;
        }

        private int _GetRefWl()
        {
            return _nRefWl;
        }

        private void _SetRefWl(int v)
        {
            _nRefWl = v;
        }

        private bool _GetMarkerZero()
        {
            return MarkerZero;
        }

        private void _SetMarkerZero(bool v)
        {
            MarkerZero = v;
        }

        private bool _GetStartZero()
        {
            return StartZero;
        }

        private void _SetStartZero(bool v)
        {
            StartZero = v;
        }

        private bool _GetStartChart()
        {
            return StartChart;
        }

        private void _SetStartChart(bool v)
        {
            StartChart = v;
        }

        /// <summary>
        /// _fDriftMax is set the same way, without a property, and travels only in full packets as
        /// field 42.
        /// </summary>
        private float _GetDriftMax()
        {
            return _fDriftMax;
        }

        private void _SetDriftMax(float v)
        {
            _fDriftMax = v;
        }

        private bool _GetMarkerChart()
        {
            return MarkerChart;
        }

        private void _SetMarkerChart(bool v)
        {
            MarkerChart = v;
        }

        private bool _GetMarkerLamp()
        {
            return MarkerLamp;
        }

        private void _SetMarkerLamp(bool v)
        {
            MarkerLamp = v;
        }

        private bool _GetReadyLampOff()
        {
            return ReadyLampOff;
        }

        /// <summary>
        /// ReadyLampOff is the last field of both the full packet and the marker packets, so
        /// padding starts right after it.
        /// </summary>
        private void _SetReadyLampOff(bool v)
        {
            ReadyLampOff = v;
        }

        #endregion
    }
}
