/*
 * Models the parameter packet of a PDA device, built on HeaderPacket. The packet code decides what
 * goes on the wire: either the full parameter set or a single section, such as the Sw1 or Sw2
 * group, the Da1 or Da2 group, the eight wavelengths, the response time, the filter, the sampling
 * frequency or the marker flags. Most settings are held twice: an assigned copy (C suffix) and a
 * measured copy (M suffix). Only the measured copy is read or written on the wire. Serialize
 * writes the header, then the body, then padding up to position 824. Before a write the body code
 * copies assigned values into measured ones, and after a read it copies measured values back into
 * assigned ones. The constructor fixes the code, so a caller picks the exchange it wants when it
 * builds the packet, before it serializes.
 */
using System;
using System.Linq;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.PDA
{
    /// <summary>
    /// Keeps no mode flag of its own: ((IPacket)this).Code is the only selector that
    /// _BeforeSerialize, _AfterDeserialize and _Serialize read. One code value therefore decides
    /// both the field layout and which C and M copies are kept in step.
    /// </summary>
    internal class ParametersPacket : HeaderPacket
    {
        /// <summary>
        /// Sent as a float. Writing converts (int)Filter to a float, and reading rounds the float
        /// back with Convert.ToInt32, so a wire value of 2.0 becomes Bessel.
        /// </summary>
        public enum FilterType
        {
            Average = 0,
            RC = 1,
            Bessel = 2
        }

        /// <summary>
        /// Used only by the Mode constructor to pick a packet code. Each read mode has an even
        /// value and is followed by the write mode for the same section, for example ReadSw1 = 4
        /// and WriteSw1 = 5. The enum value itself is never sent.
        /// </summary>
        public enum Mode
        {
            ReadAll = 0,
            WriteAll = 1,
            ReadMWaves = 2,
            WriteMWaves = 3,
            ReadSw1 = 4,
            WriteSw1 = 5,
            ReadSw2 = 6,
            WriteSw2 = 7,
            ReadDa1 = 8,
            WriteDa1 = 9,
            ReadDa2 = 10,
            WriteDa2 = 11
        }

        /// <summary>
        /// Listed from fastest to slowest. The wire carries the integer index, not the frequency.
        /// _ToDouble turns the index into hertz, so Freq0_5Hz (index 6) gives 0.5. Freq50Hz is the
        /// zero value, which the field keeps when no constructor sets it.
        /// </summary>
        public enum SamplingFreq
        {
            Freq50Hz = 0,
            Freq25Hz = 1,
            Freq10Hz = 2,
            Freq5Hz = 3,
            Freq2Hz = 4,
            Freq1Hz = 5,
            Freq0_5Hz = 6,
            Freq0_2Hz = 7,
            Freq0_1Hz = 8,
            Freq0_05Hz = 9
        }

        /// <summary>
        /// Two ints that travel only in full packets (codes 0x28 and 0x29), between the DA plot
        /// types and ResponseTime. No property exposes them, so their values change only through a
        /// full read.
        /// </summary>
        private readonly int[] _nWz = new int[2];
        /// <summary>
        /// Lists the codes _Serialize accepts. For any other code it returns before touching the
        /// wrapper, so only the header and the padding are exchanged. Every code listed here
        /// matches at least one field block in _Serialize. A code added here without a matching
        /// block would send no body fields.
        /// </summary>
        private readonly byte[] _allowedPackets =
        {
            0x28, 0x29, 0x48, 0x39, 0x42, 0x33, 0x43, 0x34, 0x44, 0x35, 0x45,
            0x36, 0x46, 0x37, 0x51, 0x52, 0x49, 0x3A, 0x47, 0x38
        };

        /// <summary>
        /// In these two-element arrays, index 0 backs the properties named 1 or I, and index 1
        /// backs those named 2 or II. C arrays hold assigned values and M arrays hold measured
        /// values. Properties pass single elements by ref to SetProperty, so each array is updated
        /// in place and never replaced.
        /// </summary>
        private readonly float[] _thresholdM = new float[2];
        private readonly float[] _thresholdC = new float[2];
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
        private readonly int[] _nDWaveC = new int[2];
        private readonly int[] _nDWaveM = new int[2];
        private readonly float[] _fChScaleC = new float[2];
        private readonly float[] _fChScaleM = new float[2];
        private readonly float[] _fChOffsetC = new float[2];
        private readonly float[] _fChOffsetM = new float[2];
        private readonly int[] _nChPlotTypeC = new int[2];
        private readonly int[] _nChPlotTypeM = new int[2];
        /// <summary>
        /// Eight wavelength slots: index 0 to 7 back WaveLength1 to WaveLength8, and each has a C
        /// and an M copy.
        /// </summary>
        private readonly int[] _nMWaveM = new int[8];
        private readonly int[] _nMWaveC = new int[8];
        /// <summary>
        /// Settings from here on have no C/M split. Reads and writes go straight to these fields,
        /// and _BeforeSerialize and _AfterDeserialize leave them alone.
        /// </summary>
        private FilterType _filter;
        private float _fResponseTime;
        private SamplingFreq _samplingFreq;
        /// <summary>
        /// _nReference, _nCompDrift, _nRefWl and _fDriftMax have no property. They are exchanged
        /// only in full packets, so only a full read changes them.
        /// </summary>
        private int _nReference;
        private int _nCompDrift;
        private int _nRefWl;
        private bool _mkZero;
        private bool _stZero;
        private bool _stChart;
        private float _fDriftMax;
        private bool _mkChart;
        private bool _mkLamp;
        private bool _rdyLampOff;


        /// <summary>
        /// Each setting from here to WaveLength8 comes as a pair sharing one Alias: the C property
        /// carries AssignedParameter and the M property carries MeasuredParameter. Callers set the
        /// C side. _BeforeSerialize copies it to the M side, which is the side _Serialize sends. On
        /// a read the M side is filled from the wire, and _AfterDeserialize then copies it into the
        /// C side.
        /// </summary>
        [AssignedParameter(Alias = "ThresholdI")]
        public float Threshold1C
        {
            get => _thresholdC[0];
            set
            {
                SetProperty(ref _thresholdC[0], value);
            }
        }

        [MeasuredParameter(Alias = "ThresholdI")]
        public float Threshold1M
        {
            get => _thresholdM[0];
            set
            {
                SetProperty(ref _thresholdM[0], value);
            }
        }

        [AssignedParameter(Alias = "ThresholdPeakWidthI")]
        public int ThresholdPeakWidth1C
        {
            get => _nPeakWidthC[0];
            set
            {
                SetProperty(ref _nPeakWidthC[0], value);
            }
        }

        [MeasuredParameter(Alias = "ThresholdPeakWidthI")]
        public int ThresholdPeakWidth1M
        {
            get => _nPeakWidthM[0];
            set
            {
                SetProperty(ref _nPeakWidthM[0], value);
            }
        }

        [AssignedParameter(Alias = "OutTypeI")]
        public int OutType1C
        {
            get => _nSwOutC[0];
            set
            {
                SetProperty(ref _nSwOutC[0], value);
            }
        }

        [MeasuredParameter(Alias = "OutTypeI")]
        public int OutType1M
        {
            get => _nSwOutM[0];
            set
            {
                SetProperty(ref _nSwOutM[0], value);
            }
        }

        [AssignedParameter(Alias = "DARefChannelI")]
        public int DARefChannel1C
        {
            get => _nSwChC[0];
            set
            {
                SetProperty(ref _nSwChC[0], value);
            }
        }

        [MeasuredParameter(Alias = "DARefChannelI")]
        public int DARefChannel1M
        {
            get => _nSwChM[0];
            set
            {
                SetProperty(ref _nSwChM[0], value);
            }
        }

        [AssignedParameter(Alias = "ThresholdII")]
        public float Threshold2C
        {
            get => _thresholdC[1];
            set
            {
                SetProperty(ref _thresholdC[1], value);
            }
        }

        [MeasuredParameter(Alias = "ThresholdII")]
        public float Threshold2M
        {
            get => _thresholdM[1];
            set
            {
                SetProperty(ref _thresholdM[1], value);
            }
        }

        [AssignedParameter(Alias = "ThresholdPeakWidthII")]
        public int ThresholdPeakWidth2C
        {
            get => _nPeakWidthC[1];
            set
            {
                SetProperty(ref _nPeakWidthC[1], value);
            }
        }

        [MeasuredParameter(Alias = "ThresholdPeakWidthII")]
        public int ThresholdPeakWidth2M
        {
            get => _nPeakWidthM[1];
            set
            {
                SetProperty(ref _nPeakWidthM[1], value);
            }
        }

        [AssignedParameter(Alias = "OutTypeII")]
        public int OutType2C
        {
            get => _nSwOutC[1];
            set
            {
                SetProperty(ref _nSwOutC[1], value);
            }
        }

        [MeasuredParameter(Alias = "OutTypeII")]
        public int OutType2M
        {
            get => _nSwOutM[1];
            set
            {
                SetProperty(ref _nSwOutM[1], value);
            }
        }

        [AssignedParameter(Alias = "DARefChannelII")]
        public int DARefChannel2C
        {
            get => _nSwChC[1];
            set
            {
                SetProperty(ref _nSwChC[1], value);
            }
        }

        [MeasuredParameter(Alias = "DARefChannelII")]
        public int DARefChannel2M
        {
            get => _nSwChM[1];
            set
            {
                SetProperty(ref _nSwChM[1], value);
            }
        }

        [AssignedParameter(Alias = "StartDelayI")]
        public float StartDelay1C
        {
            get => _fStartDelayC[0];
            set
            {
                SetProperty(ref _fStartDelayC[0], value);
            }
        }

        [MeasuredParameter(Alias = "StartDelayI")]
        public float StartDelay1M
        {
            get => _fStartDelayM[0];
            set
            {
                SetProperty(ref _fStartDelayM[0], value);
            }
        }

        [AssignedParameter(Alias = "StartDelayII")]
        public float StartDelay2C
        {
            get => _fStartDelayC[1];
            set
            {
                SetProperty(ref _fStartDelayC[1], value);
            }
        }

        [MeasuredParameter(Alias = "StartDelayII")]
        public float StartDelay2M
        {
            get => _fStartDelayM[1];
            set
            {
                SetProperty(ref _fStartDelayM[1], value);
            }
        }

        [AssignedParameter(Alias = "StopDelayI")]
        public float StopDelay1C
        {
            get => _fStopDelayC[0];
            set
            {
                SetProperty(ref _fStopDelayC[0], value);
            }
        }

        [MeasuredParameter(Alias = "StopDelayI")]
        public float StopDelay1M
        {
            get => _fStopDelayM[0];
            set
            {
                SetProperty(ref _fStopDelayM[0], value);
            }
        }

        [AssignedParameter(Alias = "StopDelayII")]
        public float StopDelay2C
        {
            get => _fStopDelayC[1];
            set
            {
                SetProperty(ref _fStopDelayC[1], value);
            }
        }

        [MeasuredParameter(Alias = "StopDelayII")]
        public float StopDelay2M
        {
            get => _fStopDelayM[1];
            set
            {
                SetProperty(ref _fStopDelayM[1], value);
            }
        }

        [AssignedParameter(Alias = "PulseWidthI")]
        public float PulseWidth1C
        {
            get => _fPulseWidthC[0];
            set
            {
                SetProperty(ref _fPulseWidthC[0], value);
            }
        }

        [MeasuredParameter(Alias = "PulseWidthI")]
        public float PulseWidth1M
        {
            get => _fPulseWidthM[0];
            set
            {
                SetProperty(ref _fPulseWidthM[0], value);
            }
        }

        [AssignedParameter(Alias = "PulseWidthII")]
        public float PulseWidth2C
        {
            get => _fPulseWidthC[1];
            set
            {
                SetProperty(ref _fPulseWidthC[1], value);
            }
        }

        [MeasuredParameter(Alias = "PulseWidthII")]
        public float PulseWidth2M
        {
            get => _fPulseWidthM[1];
            set
            {
                SetProperty(ref _fPulseWidthM[1], value);
            }
        }

        [AssignedParameter(Alias = "DAIWaveLength")]
        public int DAIWaveLengthC
        {
            get => _nDWaveC[0];
            set
            {
                SetProperty(ref _nDWaveC[0], value);
            }
        }

        [MeasuredParameter(Alias = "DAIWaveLength")]
        public int DAIWaveLengthM
        {
            get => _nDWaveM[0];
            set
            {
                SetProperty(ref _nDWaveM[0], value);
            }
        }

        [AssignedParameter(Alias = "DAIIWaveLength")]
        public int DAIIWaveLengthC
        {
            get => _nDWaveC[1];
            set
            {
                SetProperty(ref _nDWaveC[1], value);
            }
        }

        [MeasuredParameter(Alias = "DAIIWaveLength")]
        public int DAIIWaveLengthM
        {
            get => _nDWaveM[1];
            set
            {
                SetProperty(ref _nDWaveM[1], value);
            }
        }

        [AssignedParameter(Alias = "DAIScale")]
        public float DAIScaleC
        {
            get => _fChScaleC[0];
            set
            {
                SetProperty(ref _fChScaleC[0], value);
            }
        }

        [MeasuredParameter(Alias = "DAIScale")]
        public float DAIScaleM
        {
            get => _fChScaleM[0];
            set
            {
                SetProperty(ref _fChScaleM[0], value);
            }
        }

        [AssignedParameter(Alias = "DAIIScale")]
        public float DAIIScaleC
        {
            get => _fChScaleC[1];
            set
            {
                SetProperty(ref _fChScaleC[1], value);
            }
        }

        [MeasuredParameter(Alias = "DAIIScale")]
        public float DAIIScaleM
        {
            get => _fChScaleM[1];
            set
            {
                SetProperty(ref _fChScaleM[1], value);
            }
        }

        [AssignedParameter(Alias = "DAIOffset")]
        public float DAIOffsetC
        {
            get => _fChOffsetC[0];
            set
            {
                SetProperty(ref _fChOffsetC[0], value);
            }
        }

        [MeasuredParameter(Alias = "DAIOffset")]
        public float DAIOffsetM
        {
            get => _fChOffsetM[0];
            set
            {
                SetProperty(ref _fChOffsetM[0], value);
            }
        }

        [AssignedParameter(Alias = "DAIIOffset")]
        public float DAIIOffsetC
        {
            get => _fChOffsetC[1];
            set
            {
                SetProperty(ref _fChOffsetC[1], value);
            }
        }

        [MeasuredParameter(Alias = "DAIIOffset")]
        public float DAIIOffsetM
        {
            get => _fChOffsetM[1];
            set
            {
                SetProperty(ref _fChOffsetM[1], value);
            }
        }

        [AssignedParameter(Alias = "DAIPlotType")]
        public int DAIPlotTypeC
        {
            get => _nChPlotTypeC[0];
            set
            {
                SetProperty(ref _nChPlotTypeC[0], value);
            }
        }

        [MeasuredParameter(Alias = "DAIPlotType")]
        public int DAIPlotTypeM
        {
            get => _nChPlotTypeM[0];
            set
            {
                SetProperty(ref _nChPlotTypeM[0], value);
            }
        }

        [AssignedParameter(Alias = "DAIIPlotType")]
        public int DAIIPlotTypeC
        {
            get => _nChPlotTypeC[1];
            set
            {
                SetProperty(ref _nChPlotTypeC[1], value);
            }
        }

        [MeasuredParameter(Alias = "DAIIPlotType")]
        public int DAIIPlotTypeM
        {
            get => _nChPlotTypeM[1];
            set
            {
                SetProperty(ref _nChPlotTypeM[1], value);
            }
        }

        /// <summary>
        /// The wavelengths travel as a block of eight in slot order. In full packets the block
        /// comes right after the filter value; codes 0x48 and 0x39 send it alone.
        /// </summary>
        [AssignedParameter(Alias = "WaveLengthI")]
        public int WaveLength1C
        {
            get => _nMWaveC[0];
            set
            {
                SetProperty(ref _nMWaveC[0], value);
            }
        }

        [MeasuredParameter(Alias = "WaveLengthI")]
        public int WaveLength1M
        {
            get => _nMWaveM[0];
            set
            {
                SetProperty(ref _nMWaveM[0], value);
            }
        }

        [AssignedParameter(Alias = "WaveLengthII")]
        public int WaveLength2C
        {
            get => _nMWaveC[1];
            set
            {
                SetProperty(ref _nMWaveC[1], value);
            }
        }

        [MeasuredParameter(Alias = "WaveLengthII")]
        public int WaveLength2M
        {
            get => _nMWaveM[1];
            set
            {
                SetProperty(ref _nMWaveM[1], value);
            }
        }

        [AssignedParameter(Alias = "WaveLengthIII")]
        public int WaveLength3C
        {
            get => _nMWaveC[2];
            set
            {
                SetProperty(ref _nMWaveC[2], value);
            }
        }

        [MeasuredParameter(Alias = "WaveLengthIII")]
        public int WaveLength3M
        {
            get => _nMWaveM[2];
            set
            {
                SetProperty(ref _nMWaveM[2], value);
            }
        }

        [AssignedParameter(Alias = "WaveLengthIV")]
        public int WaveLength4C
        {
            get => _nMWaveC[3];
            set
            {
                SetProperty(ref _nMWaveC[3], value);
            }
        }

        [MeasuredParameter(Alias = "WaveLengthIV")]
        public int WaveLength4M
        {
            get => _nMWaveM[3];
            set
            {
                SetProperty(ref _nMWaveM[3], value);
            }
        }

        [AssignedParameter(Alias = "WaveLengthV")]
        public int WaveLength5C
        {
            get => _nMWaveC[4];
            set
            {
                SetProperty(ref _nMWaveC[4], value);
            }
        }

        [MeasuredParameter(Alias = "WaveLengthV")]
        public int WaveLength5M
        {
            get => _nMWaveM[4];
            set
            {
                SetProperty(ref _nMWaveM[4], value);
            }
        }

        [AssignedParameter(Alias = "WaveLengthVI")]
        public int WaveLength6C
        {
            get => _nMWaveC[5];
            set
            {
                SetProperty(ref _nMWaveC[5], value);
            }
        }

        [MeasuredParameter(Alias = "WaveLengthVI")]
        public int WaveLength6M
        {
            get => _nMWaveM[5];
            set
            {
                SetProperty(ref _nMWaveM[5], value);
            }
        }

        [AssignedParameter(Alias = "WaveLengthVII")]
        public int WaveLength7C
        {
            get => _nMWaveC[6];
            set
            {
                SetProperty(ref _nMWaveC[6], value);
            }
        }

        [MeasuredParameter(Alias = "WaveLengthVII")]
        public int WaveLength7M
        {
            get => _nMWaveM[6];
            set
            {
                SetProperty(ref _nMWaveM[6], value);
            }
        }

        [AssignedParameter(Alias = "WaveLengthVIII")]
        public int WaveLength8C
        {
            get => _nMWaveC[7];
            set
            {
                SetProperty(ref _nMWaveC[7], value);
            }
        }

        [MeasuredParameter(Alias = "WaveLengthVIII")]
        public int WaveLength8M
        {
            get => _nMWaveM[7];
            set
            {
                SetProperty(ref _nMWaveM[7], value);
            }
        }

        /// <summary>
        /// A single copy with only an AssignedParameter attribute. It is exchanged in full packets
        /// and alone under codes 0x47 and 0x38.
        /// </summary>
        [AssignedParameter(Alias = "Filter")]
        public FilterType Filter
        {
            get => _filter;
            set
            {
                SetProperty(ref _filter, value);
            }
        }

        /// <summary>
        /// Exchanged in full packets after the _nWz pair, and alone under codes 0x46 and 0x37.
        /// </summary>
        [AssignedParameter(Alias = "ResponseTime")]
        public float ResponseTime
        {
            get => _fResponseTime;
            set
            {
                SetProperty(ref _fResponseTime, value);
            }
        }

        /// <summary>
        /// Derived from _samplingFreq through _ToDouble and has no backing field. For example,
        /// Freq2Hz gives 2.0, and any undefined index gives 1.0.
        /// </summary>
        [AssignedParameter(Alias = "Freq")]
        public double Freq => _ToDouble(_samplingFreq);

        /// <summary>
        /// Passes nameof(Freq) along with its own name to SetProperty. Freq has no setter and
        /// changes only when this value changes.
        /// </summary>
        [AssignedParameter(Alias = "SamplingFrequency")]
        public SamplingFreq SamplingFrequency
        {
            get => _samplingFreq;
            set
            {
                SetProperty(ref _samplingFreq, value, nameof(SamplingFrequency), new[]
                {
                    nameof(Freq)
                });
            }
        }

        /// <summary>
        /// The six marker flags go out in full packets and alone under codes 0x51 and 0x52. The
        /// order is MarkerZero, StartZero and StartChart, then _fDriftMax in full packets only,
        /// then MarkerChart, MarkerLamp and ReadyLampOff.
        /// </summary>
        [AssignedParameter(Alias = "MarkerZero")]
        public bool MarkerZero
        {
            get => _mkZero;
            set
            {
                SetProperty(ref _mkZero, value);
            }
        }

        [AssignedParameter(Alias = "StartZero")]
        public bool StartZero
        {
            get => _stZero;
            set
            {
                SetProperty(ref _stZero, value);
            }
        }

        [AssignedParameter(Alias = "StartChart")]
        public bool StartChart
        {
            get => _stChart;
            set
            {
                SetProperty(ref _stChart, value);
            }
        }

        [AssignedParameter(Alias = "MarkerChart")]
        public bool MarkerChart
        {
            get => _mkChart;
            set
            {
                SetProperty(ref _mkChart, value);
            }
        }

        [AssignedParameter(Alias = "MarkerLamp")]
        public bool MarkerLamp
        {
            get => _mkLamp;
            set
            {
                SetProperty(ref _mkLamp, value);
            }
        }

        [AssignedParameter(Alias = "ReadyLampOff")]
        public bool ReadyLampOff
        {
            get => _rdyLampOff;
            set
            {
                SetProperty(ref _rdyLampOff, value);
            }
        }


        /// <summary>
        /// Uses code 0x28 with the same arguments as Mode.ReadAll. It sets Freq1Hz, so a packet
        /// that has not been read reports Freq as 1.0 rather than the 50 of enum value 0.
        /// </summary>
        public ParametersPacket() : base(0x28, 45, "ParametersPacket")
            => _samplingFreq = SamplingFreq.Freq1Hz;

        /// <summary>
        /// Code 0x52 sends only the six marker flags, so every other field keeps its default
        /// without affecting the wire. The flags are stored directly into the fields, bypassing the
        /// property setters.
        /// </summary>
        public ParametersPacket(
            bool markerZero, bool startZero,
            bool startChart, bool markerChart,
            bool markerLamp, bool readyLampOff) :
                base(0x52, 6, "ParametersPacket")
        {
            _mkZero = markerZero;
            _stZero = startZero;
            _stChart = startChart;
            _mkChart = markerChart;
            _mkLamp = markerLamp;
            _rdyLampOff = readyLampOff;
        }

        /// <summary>
        /// Code 0x38 sends only the filter value. _samplingFreq stays at index 0, Freq50Hz, but it
        /// is not sent under this code.
        /// </summary>
        public ParametersPacket(FilterType filter) : base(0x38, 1, "ParametersPacket")
            => _filter = filter;

        /// <summary>
        /// Code 0x3A sends only the sampling frequency index. The assignment bypasses the
        /// SamplingFrequency setter.
        /// </summary>
        public ParametersPacket(SamplingFreq freq) : base(0x3A, 1, "ParametersPacket")
            => _samplingFreq = freq;

        /// <summary>
        /// Code 0x37 sends only the response time.
        /// </summary>
        public ParametersPacket(float responseTime) : base(0x37, 1, "ParametersPacket")
            => _fResponseTime = responseTime;

        /// <summary>
        /// The base call sets the full write code 0x29. Section write modes and the read modes
        /// replace it through Init. WriteAll leaves 0x29 in place.
        /// </summary>
        public ParametersPacket(Mode mode, ParametersPacket outer = null)
            : base(0x29, 45, "ParametersPacket")
        {
            switch (mode)
            {
            case Mode.ReadAll:
                Init(0x28, 45, "ParametersPacket");
                break;

            case Mode.ReadMWaves:
                Init(0x48, 8, "ParametersPacket");
                break;

            case Mode.ReadSw1:
                Init(0x42, 7, "ParametersPacket");
                break;

            case Mode.ReadSw2:
                Init(0x43, 7, "ParametersPacket");
                break;

            case Mode.ReadDa1:
                Init(0x44, 4, "ParametersPacket");
                break;

            case Mode.ReadDa2:
                Init(0x45, 4, "ParametersPacket");
                break;

            case Mode.WriteMWaves:
                Init(0x39, 8, "ParametersPacket");

                // Without outer, the section's C fields stay zero, and _BeforeSerialize copies
                // those zeros into the M fields that get sent.
                if (outer == null)
                    break;

                // Only the C side is copied here. _BeforeSerialize later moves these values into
                // the M side, which is what _Serialize writes.
                _nMWaveC[0] = outer.WaveLength1C;
                _nMWaveC[1] = outer.WaveLength2C;
                _nMWaveC[2] = outer.WaveLength3C;
                _nMWaveC[3] = outer.WaveLength4C;
                _nMWaveC[4] = outer.WaveLength5C;
                _nMWaveC[5] = outer.WaveLength6C;
                _nMWaveC[6] = outer.WaveLength7C;
                _nMWaveC[7] = outer.WaveLength8C;

                break;

            case Mode.WriteSw1:
                Init(0x33, 7, "ParametersPacket");

                if (outer == null)
                    break;

                _thresholdC[0] = outer.Threshold1C;
                _nPeakWidthC[0] = outer.ThresholdPeakWidth1C;
                _fStartDelayC[0] = outer.StartDelay1C;
                _fStopDelayC[0] = outer.StopDelay1C;
                _fPulseWidthC[0] = outer.PulseWidth1C;
                _nSwChC[0] = outer.DARefChannel1C;
                _nSwOutC[0] = outer.OutType1C;

                break;

            case Mode.WriteSw2:
                Init(0x34, 7, "ParametersPacket");

                if (outer == null)
                    break;

                _thresholdC[1] = outer.Threshold2C;
                _nPeakWidthC[1] = outer.ThresholdPeakWidth2C;
                _fStartDelayC[1] = outer.StartDelay2C;
                _fStopDelayC[1] = outer.StopDelay2C;
                _fPulseWidthC[1] = outer.PulseWidth2C;
                _nSwChC[1] = outer.DARefChannel2C;
                _nSwOutC[1] = outer.OutType2C;

                break;

            case Mode.WriteDa1:
                Init(0x35, 4, "ParametersPacket");

                if (outer == null)
                    break;

                _nDWaveC[0] = outer.DAIWaveLengthC;
                _fChScaleC[0] = outer.DAIScaleC;
                _fChOffsetC[0] = outer.DAIOffsetC;
                _nChPlotTypeC[0] = outer.DAIPlotTypeC;

                break;

            case Mode.WriteDa2:
                Init(0x36, 4, "ParametersPacket");

                if (outer == null)
                    break;

                _nDWaveC[1] = outer.DAIIWaveLengthC;
                _fChScaleC[1] = outer.DAIIScaleC;
                _fChOffsetC[1] = outer.DAIIOffsetC;
                _nChPlotTypeC[1] = outer.DAIIPlotTypeC;

                break;
            }
        }

        /// <summary>
        /// Runs only for a WriterWrapper, before any body field is written. It mirrors C into M for
        /// the sections the code covers: code 0x29 covers all five sections, and each section write
        /// code covers one. Without this step _Serialize would send whatever the M fields last
        /// held, which is zero or the result of an earlier read.
        /// </summary>
        private void _BeforeSerialize(WriterWrapper writerWrapper)
        {
            uint code = ((IPacket) this).Code;

            // Group 1 of thresholds, peak widths, delays, pulse width, reference channel and out
            // type, for a full write or a Sw1 write (0x33).
            if (code == 0x29 || code == 0x33)
            {
                Threshold1M = Threshold1C;
                ThresholdPeakWidth1M = ThresholdPeakWidth1C;
                StartDelay1M = StartDelay1C;
                StopDelay1M = StopDelay1C;
                PulseWidth1M = PulseWidth1C;
                DARefChannel1M = DARefChannel1C;
                OutType1M = OutType1C;
            }

            if (code == 0x29 || code == 0x34)
            {
                Threshold2M = Threshold2C;
                ThresholdPeakWidth2M = ThresholdPeakWidth2C;
                StartDelay2M = StartDelay2C;
                StopDelay2M = StopDelay2C;
                PulseWidth2M = PulseWidth2C;
                DARefChannel2M = DARefChannel2C;
                OutType2M = OutType2C;
            }

            if (code == 0x29 || code == 0x35)
            {
                DAIWaveLengthM = DAIWaveLengthC;
                DAIScaleM = DAIScaleC;
                DAIOffsetM = DAIOffsetC;
                DAIPlotTypeM = DAIPlotTypeC;
            }

            if (code == 0x29 || code == 0x36)
            {
                DAIIWaveLengthM = DAIIWaveLengthC;
                DAIIScaleM = DAIIScaleC;
                DAIIOffsetM = DAIIOffsetC;
                DAIIPlotTypeM = DAIIPlotTypeC;
            }

            // The wavelength block, for a full write or a wavelength-only write (0x39).
            if (code == 0x29 || code == 0x39)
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
        /// Runs after every body field has been read, and only for a ReaderWrapper. It increments
        /// the inherited Count once per read. It then copies M into C for the sections the code
        /// covers, so a 0x42 read refreshes group 1 and leaves the other C values as they were.
        /// </summary>
        private void _AfterDeserialize(ReaderWrapper readerWrapper)
        {
            uint code = ((IPacket) this).Code;

            // The increment happens for every accepted code, including ones with no C/M section,
            // such as 0x47 or 0x49.
            ++Count;

            if (code == 0x28 || code == 0x42)
            {
                Threshold1C = Threshold1M;
                ThresholdPeakWidth1C = ThresholdPeakWidth1M;
                StartDelay1C = StartDelay1M;
                StopDelay1C = StopDelay1M;
                PulseWidth1C = PulseWidth1M;
                DARefChannel1C = DARefChannel1M;
                OutType1C = OutType1M;
            }

            if (code == 0x28 || code == 0x43)
            {
                Threshold2C = Threshold2M;
                ThresholdPeakWidth2C = ThresholdPeakWidth2M;
                StartDelay2C = StartDelay2M;
                StopDelay2C = StopDelay2M;
                PulseWidth2C = PulseWidth2M;
                DARefChannel2C = DARefChannel2M;
                OutType2C = OutType2M;
            }

            if (code == 0x28 || code == 0x44)
            {
                DAIWaveLengthC = DAIWaveLengthM;
                DAIScaleC = DAIScaleM;
                DAIOffsetC = DAIOffsetM;
                DAIPlotTypeC = DAIPlotTypeM;
            }

            if (code == 0x28 || code == 0x45)
            {
                DAIIWaveLengthC = DAIIWaveLengthM;
                DAIIScaleC = DAIIScaleM;
                DAIIOffsetC = DAIIOffsetM;
                DAIIPlotTypeC = DAIIPlotTypeM;
            }

            if (code == 0x28 || code == 0x48)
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
        /// Maps each enum index to hertz, for example Freq25Hz (index 1) to 25.0.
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

            // Reached when the index read off the wire is outside 0 to 9, for example 12. Freq
            // then reports 1.0 while SamplingFrequency keeps the raw value 12.
            default:
                return 1;
            }
        }

        /// <summary>
        /// One routine serves both directions: the wrapper type decides whether values are written
        /// or read. Fields are positional, so the order of the AsSingle calls is the layout, and
        /// reordering them changes what the other side sees. A full-packet code matches several of
        /// the blocks below, and these blocks build its layout in sequence.
        /// </summary>
        private void _Serialize(Wrapper wrapper)
        {
            // The code is narrowed to a byte so it can be looked up in _allowedPackets.
            byte code = (byte) ((IPacket) this).Code;

            if (!_allowedPackets.Contains(code))
                return;

            // Must come before the field calls so that the M values written reflect the current C
            // values.
            if (wrapper is WriterWrapper writerWrapper)
                _BeforeSerialize(writerWrapper);

            // This is the full-packet head. Groups 1 and 2 are interleaved field by field
            // (Threshold1, Threshold2, and so on), followed by the DA I/II pairs, the _nWz pair,
            // ResponseTime and Filter. The wavelength, sampling, reference, marker and drift
            // blocks further down also match 0x28 and 0x29, so they extend this same packet.
            if (code == 0x28 || code == 0x29)
            {
                wrapper.AsSingle(() => Threshold1M, v => Threshold1M = v);
                wrapper.AsSingle(() => Threshold2M, v => Threshold2M = v);

                wrapper.AsSingle(() => ThresholdPeakWidth1M, v => ThresholdPeakWidth1M = v);
                wrapper.AsSingle(() => ThresholdPeakWidth2M, v => ThresholdPeakWidth2M = v);

                wrapper.AsSingle(() => StartDelay1M, v => StartDelay1M = v);
                wrapper.AsSingle(() => StartDelay2M, v => StartDelay2M = v);

                wrapper.AsSingle(() => StopDelay1M, v => StopDelay1M = v);
                wrapper.AsSingle(() => StopDelay2M, v => StopDelay2M = v);

                wrapper.AsSingle(() => PulseWidth1M, v => PulseWidth1M = v);
                wrapper.AsSingle(() => PulseWidth2M, v => PulseWidth2M = v);

                wrapper.AsSingle(() => DARefChannel1M, v => DARefChannel1M = v);
                wrapper.AsSingle(() => DARefChannel2M, v => DARefChannel2M = v);

                wrapper.AsSingle(() => OutType1M, v => OutType1M = v);
                wrapper.AsSingle(() => OutType2M, v => OutType2M = v);

                wrapper.AsSingle(() => DAIWaveLengthM, v => DAIWaveLengthM = v);
                wrapper.AsSingle(() => DAIIWaveLengthM, v => DAIIWaveLengthM = v);

                wrapper.AsSingle(() => DAIScaleM, v => DAIScaleM = v);
                wrapper.AsSingle(() => DAIIScaleM, v => DAIIScaleM = v);

                wrapper.AsSingle(() => DAIOffsetM, v => DAIOffsetM = v);
                wrapper.AsSingle(() => DAIIOffsetM, v => DAIIOffsetM = v);

                wrapper.AsSingle(() => DAIPlotTypeM, v => DAIPlotTypeM = v);
                wrapper.AsSingle(() => DAIIPlotTypeM, v => DAIIPlotTypeM = v);

                wrapper.AsSingle(() => _nWz[0], v => _nWz[0] = v);
                wrapper.AsSingle(() => _nWz[1], v => _nWz[1] = v);

                wrapper.AsSingle(() => ResponseTime, v => ResponseTime = v);
                // Filter is cast to int and then widened to a float for the wire. On read,
                // Convert.ToInt32 rounds to the nearest integer with ties to even, so 1.0 gives RC
                // and 2.5 gives 2, which is Bessel.
                wrapper.AsSingle<float>(() => (int) Filter, v => Filter = (FilterType) Convert.ToInt32(v));
            }

            // Each section block is shared by that section's read code and write code with the
            // same field order. Unlike the full packet, a group's fields here are contiguous, not
            // interleaved with the other group's.
            if (code == 0x42 || code == 0x33)
            {
                wrapper.AsSingle(() => Threshold1M, v => Threshold1M = v);
                wrapper.AsSingle(() => ThresholdPeakWidth1M, v => ThresholdPeakWidth1M = v);

                wrapper.AsSingle(() => StartDelay1M, v => StartDelay1M = v);
                wrapper.AsSingle(() => StopDelay1M, v => StopDelay1M = v);

                wrapper.AsSingle(() => PulseWidth1M, v => PulseWidth1M = v);
                wrapper.AsSingle(() => DARefChannel1M, v => DARefChannel1M = v);

                wrapper.AsSingle(() => OutType1M, v => OutType1M = v);
            }

            if (code == 0x43 || code == 0x34)
            {
                wrapper.AsSingle(() => Threshold2M, v => Threshold2M = v);
                wrapper.AsSingle(() => ThresholdPeakWidth2M, v => ThresholdPeakWidth2M = v);

                wrapper.AsSingle(() => StartDelay2M, v => StartDelay2M = v);
                wrapper.AsSingle(() => StopDelay2M, v => StopDelay2M = v);

                wrapper.AsSingle(() => PulseWidth2M, v => PulseWidth2M = v);
                wrapper.AsSingle(() => DARefChannel2M, v => DARefChannel2M = v);

                wrapper.AsSingle(() => OutType2M, v => OutType2M = v);
            }

            if (code == 0x44 || code == 0x35)
            {
                wrapper.AsSingle(() => DAIWaveLengthM, v => DAIWaveLengthM = v);

                wrapper.AsSingle(() => DAIScaleM, v => DAIScaleM = v);
                wrapper.AsSingle(() => DAIOffsetM, v => DAIOffsetM = v);

                wrapper.AsSingle(() => DAIPlotTypeM, v => DAIPlotTypeM = v);
            }

            if (code == 0x45 || code == 0x36)
            {
                wrapper.AsSingle(() => DAIIWaveLengthM, v => DAIIWaveLengthM = v);

                wrapper.AsSingle(() => DAIIScaleM, v => DAIIScaleM = v);
                wrapper.AsSingle(() => DAIIOffsetM, v => DAIIOffsetM = v);

                wrapper.AsSingle(() => DAIIPlotTypeM, v => DAIIPlotTypeM = v);
            }

            // The one block that serves four codes: the wavelength-only read and write, and both
            // full-packet codes.
            if (code == 0x48 || code == 0x39 || code == 0x28 || code == 0x29)
            {
                wrapper.AsSingle(() => WaveLength1M, v => WaveLength1M = v);
                wrapper.AsSingle(() => WaveLength2M, v => WaveLength2M = v);
                wrapper.AsSingle(() => WaveLength3M, v => WaveLength3M = v);
                wrapper.AsSingle(() => WaveLength4M, v => WaveLength4M = v);
                wrapper.AsSingle(() => WaveLength5M, v => WaveLength5M = v);
                wrapper.AsSingle(() => WaveLength6M, v => WaveLength6M = v);
                wrapper.AsSingle(() => WaveLength7M, v => WaveLength7M = v);
                wrapper.AsSingle(() => WaveLength8M, v => WaveLength8M = v);
            }

            // Response time alone: 0x46 reads it and 0x37 writes it.
            if (code == 0x46 || code == 0x37)
                wrapper.AsSingle(() => ResponseTime, v => ResponseTime = v);

            // Filter alone: 0x47 reads it and 0x38 writes it, using the same float conversion as
            // in the full packet.
            if (code == 0x47 || code == 0x38)
                wrapper.AsSingle<float>(() => (int) Filter, v => Filter = (FilterType) Convert.ToInt32(v));

            // The sampling frequency is sent as its enum index in float form. The read path sets
            // the property and then raises a change notification for Freq, because Freq is
            // computed from this index.
            if (code == 0x28 || code == 0x29 || code == 0x49 || code == 0x3A)
            {
                wrapper.AsSingle<float>(() => (int) SamplingFrequency, v =>
                    {
                        SamplingFrequency =
                            (SamplingFreq) Convert.ToInt32(v);

                        RaisePropertyChanged(nameof(Freq));
                    });
            }

            // These three ints appear only in full packets, placed after the sampling frequency
            // and before the first marker flags.
            if (code == 0x28 || code == 0x29)
            {
                wrapper.AsSingle(() => _nReference, v => _nReference = v);
                wrapper.AsSingle(() => _nCompDrift, v => _nCompDrift = v);
                wrapper.AsSingle(() => _nRefWl, v => _nRefWl = v);
            }

            // Under 0x51 and 0x52 this block and the one at the next marker check run back to
            // back, because the _fDriftMax line between them matches only the full-packet codes.
            if (code == 0x28 || code == 0x29 || code == 0x51 || code == 0x52)
            {
                wrapper.AsSingle(() => MarkerZero, v => MarkerZero = v);
                wrapper.AsSingle(() => StartZero, v => StartZero = v);
                wrapper.AsSingle(() => StartChart, v => StartChart = v);
            }

            if (code == 0x28 || code == 0x29)
                wrapper.AsSingle(() => _fDriftMax, v => _fDriftMax = v);

            if (code == 0x28 || code == 0x29 || code == 0x51 || code == 0x52)
            {
                wrapper.AsSingle(() => MarkerChart, v => MarkerChart = v);
                wrapper.AsSingle(() => MarkerLamp, v => MarkerLamp = v);
                wrapper.AsSingle(() => ReadyLampOff, v => ReadyLampOff = v);
            }

            // Runs only after every field has been read, so the M values copied into C are
            // complete.
            if (wrapper is ReaderWrapper readerWrapper)
                _AfterDeserialize(readerWrapper);
        }

        /// <summary>
        /// Writes or reads the header through the base class first, then the body chosen by the
        /// code, then padding, so every ParametersPacket ends at the same position.
        /// </summary>
        public override void Serialize(Wrapper wrapper)
        {
            base.Serialize(wrapper);

            _Serialize(wrapper);

            // The padding length is whatever remains up to position 824. For example, if the body
            // ends at position 300, padSize is 524.
            int padSize = (int) (824L - wrapper.Position);

            // On write, the padding is a freshly allocated array, which is all zero bytes. On
            // read, the setter discards the bytes.
            wrapper.AsBytes(padSize, () => new byte[padSize], _ => { });
        }
    }
}
