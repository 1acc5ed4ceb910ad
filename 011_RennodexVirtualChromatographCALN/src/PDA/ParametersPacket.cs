/*
 * Models a PDA parameter block as packets that read or write either the whole block or one
 * parameter group. The packet code set in a constructor decides which fields go on the wire. Most
 * parameters are held twice: an M copy that is actually streamed and a C copy that callers edit.
 * Serialize handles the base part first, then calls _Serialize. When writing, _Serialize copies
 * the C values of the groups the code covers into M, streams the matching fields through
 * Wrapper.AsSingle, and when reading copies the received M values back into C; Serialize then pads
 * the stream up to 824.
 */
using System;
using System.Linq;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.PDA
{
    /// <summary>
    /// One instance works in both directions: the same _Serialize call sequence runs against a
    /// WriterWrapper or a ReaderWrapper, so the order of AsSingle calls there is the byte layout
    /// for sending and receiving alike.
    /// </summary>
    internal class ParametersPacket : HeaderPacket
    {
        /// <summary>
        /// Mode values only select a case in the constructor switch and are not packet codes. For
        /// example, WriteSw1 (0x05) becomes code 0x33 and ReadDa2 (0x0A) becomes 0x45. Each read
        /// mode is even and its write mode is the next odd value.
        /// </summary>
        public enum Mode : int
        {
            ReadAll = 0x00,
            WriteAll = 0x01,
            ReadMWaves = 0x02,
            WriteMWaves = 0x03,
            ReadSw1 = 0x04,
            WriteSw1 = 0x05,
            ReadSw2 = 0x06,
            WriteSw2 = 0x07,
            ReadDa1 = 0x08,
            WriteDa1 = 0x09,
            ReadDa2 = 0x0A,
            WriteDa2 = 0x0B
        }
        /// <summary>
        /// The member's number itself is streamed as a float, so the numbering must not change.
        /// Freq1Hz (0x05) travels as 5.0, while _ToDouble reports it through Freq as 1.0.
        /// </summary>
        public enum SamplingFreq
        {
            Freq50Hz = 0x00,
            Freq25Hz = 0x01,
            Freq10Hz = 0x02,
            Freq5Hz = 0x03,
            Freq2Hz = 0x04,
            Freq1Hz = 0x05,
            Freq0_5Hz = 0x06,
            Freq0_2Hz = 0x07,
            Freq0_1Hz = 0x08,
            Freq0_05Hz = 0x09
        }

        /// <summary>
        /// Streamed as the float of its number, so Bessel travels as 2.0 and is rebuilt from the
        /// read value with Convert.ToInt32.
        /// </summary>
        public enum FilterType
        {
            Average = 0x00,
            RC = 0x01,
            Bessel = 0x02
        }

        #region Constructors
        /// <summary>
        /// Read-all packet with code 0x28. 0x2d is 45, the number of values _Serialize handles for
        /// 0x28: 26 in the first block, 8 wavelengths, the sampling rate, three reference ints, six
        /// flags and the drift limit. Only this constructor sets Freq1Hz; the others leave
        /// _samplingFreq at its enum default, Freq50Hz.
        /// </summary>
        public ParametersPacket()
            : base(0x28, 0x2d, "ParametersPacket")
        {
            _samplingFreq = SamplingFreq.Freq1Hz;
        }

        /// <summary>
        /// Code 0x52 with 6 values, matching the two flag trios that _Serialize emits for 0x51 and
        /// 0x52, in the order MarkerZero, StartZero, StartChart, MarkerChart, MarkerLamp,
        /// ReadyLampOff. Fields are set directly here, so SetProperty is not called.
        /// </summary>
        public ParametersPacket(bool markerZero, bool startZero,
                                bool startChart, bool markerChart,
                                bool markerLamp, bool readyLampOff)
            : base(0x52, 0x06, "ParametersPacket")
        {
            _mkZero = markerZero;
            _stZero = startZero;
            _stChart = startChart;
            _mkChart = markerChart;
            _mkLamp = markerLamp;
            _rdyLampOff = readyLampOff;
        }

        /// <summary>
        /// Code 0x38 carries only the filter as a single float, which is why the value count is
        /// 0x01.
        /// </summary>
        public ParametersPacket(FilterType filter)
            : base(0x38, 0x01, "ParametersPacket")
        {
            _filter = filter;
        }

        /// <summary>
        /// Code 0x3a carries only the sampling-rate enum, again as a single float.
        /// </summary>
        public ParametersPacket(SamplingFreq freq)
            : base(0x3a, 0x01, "ParametersPacket")
        {
            _samplingFreq = freq;
        }

        /// <summary>
        /// Code 0x37 carries only the response time; _Serialize reaches it through the 0x37 branch.
        /// </summary>
        public ParametersPacket(float responseTime)
            : base(0x37, 0x01, "ParametersPacket")
        {
            _fResponseTime = responseTime;
        }

        /// <summary>
        /// This builds a write packet for one parameter group, copying the group's configured
        /// values from outer when outer is given. The base is first set to the full write code 0x29
        /// with 0x2d. The section write modes and the read modes then re-initialise it to their own
        /// code. WriteAll is left as the full write packet.
        /// </summary>
        public ParametersPacket(Mode mode, ParametersPacket outer = null)
            : base(0x29, 0x2d, "ParametersPacket")
        {
            // Each Init pairs a code with the number of values its _Serialize branch handles. 0x07
            // is the seven fields of a switch group, 0x04 the four fields of a DA group and 0x08
            // the eight wavelengths. Modes without a case keep the code and count already given to
            // the base.
            switch (mode)
            {
                // Read modes take nothing from outer. Their values arrive on deserialization, and
                // _AfterDeserialize then copies them into the C fields.
                case Mode.ReadAll:
                    Init(0x28, 0x2d, "ParametersPacket");
                    break;
                case Mode.ReadMWaves:
                    Init(0x48, 0x08, "ParametersPacket");
                    break;
                case Mode.ReadSw1:
                    Init(0x42, 0x07, "ParametersPacket");
                    break;
                case Mode.ReadSw2:
                    Init(0x43, 0x07, "ParametersPacket");
                    break;
                case Mode.ReadDa1:
                    Init(0x44, 0x04, "ParametersPacket");
                    break;
                case Mode.ReadDa2:
                    Init(0x45, 0x04, "ParametersPacket");
                    break;
                case Mode.WriteMWaves:
                    Init(0x39, 0x08, "ParametersPacket");
                    // Filling the C slots is enough, because for code 0x39 _BeforeSerialize copies
                    // C into M just before writing. Writing the array slots directly bypasses
                    // SetProperty. When outer is null, the C slots keep their current values,
                    // which are zero for a fresh packet.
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
                // Only slot 0 of each two-slot array is filled. Slot 1 belongs to switch group 2,
                // which code 0x33 neither copies nor streams.
                case Mode.WriteSw1:
                    Init(0x33, 0x07, "ParametersPacket");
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
                case Mode.WriteSw2:
                    Init(0x34, 0x07, "ParametersPacket");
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
                // Same pattern for DA group 1: the four values go into slot 0 and are sent under
                // code 0x35.
                case Mode.WriteDa1:
                    Init(0x35, 0x04, "ParametersPacket");
                    if (outer != null)
                    {
                        _nDWaveC[0] = outer.DAIWaveLengthC;
                        _fChScaleC[0] = outer.DAIScaleC;
                        _fChOffsetC[0] = outer.DAIOffsetC;
                        _nChPlotTypeC[0] = outer.DAIPlotTypeC;
                    }
                    break;
                case Mode.WriteDa2:
                    Init(0x36, 0x04, "ParametersPacket");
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
        #endregion

        #region Properties
        [MeasuredParameter(Alias = "ThresholdI")]
        public float Threshold1M
        {
            get => _thresholdM[0];
            set => SetProperty(ref _thresholdM[0], value);
        }

        [ConfigParameter(Alias = "ThresholdI")]
        public float Threshold1C
        {
            get => _thresholdC[0];
            set => SetProperty(ref _thresholdC[0], value);
        }

        [MeasuredParameter(Alias = "ThresholdPeakWidthI")]
        public int ThresholdPeakWidth1M
        {
            get => _nPeakWidthM[0];
            set => SetProperty(ref _nPeakWidthM[0], value);
        }

        [ConfigParameter(Alias = "ThresholdPeakWidthI")]
        public int ThresholdPeakWidth1C
        {
            get => _nPeakWidthC[0];
            set => SetProperty(ref _nPeakWidthC[0], value);
        }

        [MeasuredParameter(Alias = "OutTypeI")]
        public int OutType1M
        {
            get => _nSwOutM[0];
            set => SetProperty(ref _nSwOutM[0], value);
        }

        [ConfigParameter(Alias = "OutTypeI")]
        public int OutType1C
        {
            get => _nSwOutC[0];
            set => SetProperty(ref _nSwOutC[0], value);
        }

        [MeasuredParameter(Alias = "DARefChannelI")]
        public int DARefChannel1M
        {
            get => _nSwChM[0];
            set => SetProperty(ref _nSwChM[0], value);
        }

        [ConfigParameter(Alias = "DARefChannelI")]
        public int DARefChannel1C
        {
            get => _nSwChC[0];
            set => SetProperty(ref _nSwChC[0], value);
        }

        [MeasuredParameter(Alias = "ThresholdII")]
        public float Threshold2M
        {
            get => _thresholdM[1];
            set => SetProperty(ref _thresholdM[1], value);
        }

        [ConfigParameter(Alias = "ThresholdII")]
        public float Threshold2C
        {
            get => _thresholdC[1];
            set => SetProperty(ref _thresholdC[1], value);
        }

        [MeasuredParameter(Alias = "ThresholdPeakWidthII")]
        public int ThresholdPeakWidth2M
        {
            get => _nPeakWidthM[1];
            set => SetProperty(ref _nPeakWidthM[1], value);
        }

        [ConfigParameter(Alias = "ThresholdPeakWidthII")]
        public int ThresholdPeakWidth2C
        {
            get => _nPeakWidthC[1];
            set => SetProperty(ref _nPeakWidthC[1], value);
        }

        [MeasuredParameter(Alias = "OutTypeII")]
        public int OutType2M
        {
            get => _nSwOutM[1];
            set => SetProperty(ref _nSwOutM[1], value);
        }

        [ConfigParameter(Alias = "OutTypeII")]
        public int OutType2C
        {
            get => _nSwOutC[1];
            set => SetProperty(ref _nSwOutC[1], value);
        }

        [MeasuredParameter(Alias = "DARefChannelII")]
        public int DARefChannel2M
        {
            get => _nSwChM[1];
            set => SetProperty(ref _nSwChM[1], value);
        }

        [ConfigParameter(Alias = "DARefChannelII")]
        public int DARefChannel2C
        {
            get => _nSwChC[1];
            set => SetProperty(ref _nSwChC[1], value);
        }

        [MeasuredParameter(Alias = "StartDelayI")]
        public float StartDelay1M
        {
            get => _fStartDelayM[0];
            set => SetProperty(ref _fStartDelayM[0], value);
        }

        [ConfigParameter(Alias = "StartDelayI")]
        public float StartDelay1C
        {
            get => _fStartDelayC[0];
            set => SetProperty(ref _fStartDelayC[0], value);
        }

        [MeasuredParameter(Alias = "StartDelayII")]
        public float StartDelay2M
        {
            get => _fStartDelayM[1];
            set => SetProperty(ref _fStartDelayM[1], value);
        }

        [ConfigParameter(Alias = "StartDelayII")]
        public float StartDelay2C
        {
            get => _fStartDelayC[1];
            set => SetProperty(ref _fStartDelayC[1], value);
        }

        [MeasuredParameter(Alias = "StopDelayI")]
        public float StopDelay1M
        {
            get => _fStopDelayM[0];
            set => SetProperty(ref _fStopDelayM[0], value);
        }

        [ConfigParameter(Alias = "StopDelayI")]
        public float StopDelay1C
        {
            get => _fStopDelayC[0];
            set => SetProperty(ref _fStopDelayC[0], value);
        }

        [MeasuredParameter(Alias = "StopDelayII")]
        public float StopDelay2M
        {
            get => _fStopDelayM[1];
            set => SetProperty(ref _fStopDelayM[1], value);
        }

        [ConfigParameter(Alias = "StopDelayII")]
        public float StopDelay2C
        {
            get => _fStopDelayC[1];
            set => SetProperty(ref _fStopDelayC[1], value);
        }

        [MeasuredParameter(Alias = "PulseWidthI")]
        public float PulseWidth1M
        {
            get => _fPulseWidthM[0];
            set => SetProperty(ref _fPulseWidthM[0], value);
        }

        [ConfigParameter(Alias = "PulseWidthI")]
        public float PulseWidth1C
        {
            get => _fPulseWidthC[0];
            set => SetProperty(ref _fPulseWidthC[0], value);
        }

        [MeasuredParameter(Alias = "PulseWidthII")]
        public float PulseWidth2M
        {
            get => _fPulseWidthM[1];
            set => SetProperty(ref _fPulseWidthM[1], value);
        }

        [ConfigParameter(Alias = "PulseWidthII")]
        public float PulseWidth2C
        {
            get => _fPulseWidthC[1];
            set => SetProperty(ref _fPulseWidthC[1], value);
        }

        [MeasuredParameter(Alias = "DAIWaveLength")]
        public int DAIWaveLengthM
        {
            get => _nDWaveM[0];
            set => SetProperty(ref _nDWaveM[0], value);
        }

        [ConfigParameter(Alias = "DAIWaveLength")]
        public int DAIWaveLengthC
        {
            get => _nDWaveC[0];
            set => SetProperty(ref _nDWaveC[0], value);
        }

        [MeasuredParameter(Alias = "DAIIWaveLength")]
        public int DAIIWaveLengthM
        {
            get => _nDWaveM[1];
            set => SetProperty(ref _nDWaveM[1], value);
        }

        [ConfigParameter(Alias = "DAIIWaveLength")]
        public int DAIIWaveLengthC
        {
            get => _nDWaveC[1];
            set => SetProperty(ref _nDWaveC[1], value);
        }

        [MeasuredParameter(Alias = "DAIScale")]
        public float DAIScaleM
        {
            get => _fChScaleM[0];
            set => SetProperty(ref _fChScaleM[0], value);
        }

        [ConfigParameter(Alias = "DAIScale")]
        public float DAIScaleC
        {
            get => _fChScaleC[0];
            set => SetProperty(ref _fChScaleC[0], value);
        }

        [MeasuredParameter(Alias = "DAIIScale")]
        public float DAIIScaleM
        {
            get => _fChScaleM[1];
            set => SetProperty(ref _fChScaleM[1], value);
        }

        [ConfigParameter(Alias = "DAIIScale")]
        public float DAIIScaleC
        {
            get => _fChScaleC[1];
            set => SetProperty(ref _fChScaleC[1], value);
        }

        [MeasuredParameter(Alias = "DAIOffset")]
        public float DAIOffsetM
        {
            get => _fChOffsetM[0];
            set => SetProperty(ref _fChOffsetM[0], value);
        }

        [ConfigParameter(Alias = "DAIOffset")]
        public float DAIOffsetC
        {
            get => _fChOffsetC[0];
            set => SetProperty(ref _fChOffsetC[0], value);
        }

        [MeasuredParameter(Alias = "DAIIOffset")]
        public float DAIIOffsetM
        {
            get => _fChOffsetM[1];
            set => SetProperty(ref _fChOffsetM[1], value);
        }

        [ConfigParameter(Alias = "DAIIOffset")]
        public float DAIIOffsetC
        {
            get => _fChOffsetC[1];
            set => SetProperty(ref _fChOffsetC[1], value);
        }

        [MeasuredParameter(Alias = "DAIPlotType")]
        public int DAIPlotTypeM
        {
            get => _nChPlotTypeM[0];
            set => SetProperty(ref _nChPlotTypeM[0], value);
        }

        [ConfigParameter(Alias = "DAIPlotType")]
        public int DAIPlotTypeC
        {
            get => _nChPlotTypeC[0];
            set => SetProperty(ref _nChPlotTypeC[0], value);
        }

        [MeasuredParameter(Alias = "DAIIPlotType")]
        public int DAIIPlotTypeM
        {
            get => _nChPlotTypeM[1];
            set => SetProperty(ref _nChPlotTypeM[1], value);
        }

        [ConfigParameter(Alias = "DAIIPlotType")]
        public int DAIIPlotTypeC
        {
            get => _nChPlotTypeC[1];
            set => SetProperty(ref _nChPlotTypeC[1], value);
        }

        [MeasuredParameter(Alias = "WaveLengthI")]
        public int WaveLength1M
        {
            get => _nMWaveM[0];
            set => SetProperty(ref _nMWaveM[0], value);
        }

        [ConfigParameter(Alias = "WaveLengthI")]
        public int WaveLength1C
        {
            get => _nMWaveC[0];
            set => SetProperty(ref _nMWaveC[0], value);
        }

        [MeasuredParameter(Alias = "WaveLengthII")]
        public int WaveLength2M
        {
            get => _nMWaveM[1];
            set => SetProperty(ref _nMWaveM[1], value);
        }

        [ConfigParameter(Alias = "WaveLengthII")]
        public int WaveLength2C
        {
            get => _nMWaveC[1];
            set => SetProperty(ref _nMWaveC[1], value);
        }

        [MeasuredParameter(Alias = "WaveLengthIII")]
        public int WaveLength3M
        {
            get => _nMWaveM[2];
            set => SetProperty(ref _nMWaveM[2], value);
        }

        [ConfigParameter(Alias = "WaveLengthIII")]
        public int WaveLength3C
        {
            get => _nMWaveC[2];
            set => SetProperty(ref _nMWaveC[2], value);
        }

        [MeasuredParameter(Alias = "WaveLengthIV")]
        public int WaveLength4M
        {
            get => _nMWaveM[3];
            set => SetProperty(ref _nMWaveM[3], value);
        }

        [ConfigParameter(Alias = "WaveLengthIV")]
        public int WaveLength4C
        {
            get => _nMWaveC[3];
            set => SetProperty(ref _nMWaveC[3], value);
        }

        [MeasuredParameter(Alias = "WaveLengthV")]
        public int WaveLength5M
        {
            get => _nMWaveM[4];
            set => SetProperty(ref _nMWaveM[4], value);
        }

        [ConfigParameter(Alias = "WaveLengthV")]
        public int WaveLength5C
        {
            get => _nMWaveC[4];
            set => SetProperty(ref _nMWaveC[4], value);
        }

        [MeasuredParameter(Alias = "WaveLengthVI")]
        public int WaveLength6M
        {
            get => _nMWaveM[5];
            set => SetProperty(ref _nMWaveM[5], value);
        }

        [ConfigParameter(Alias = "WaveLengthVI")]
        public int WaveLength6C
        {
            get => _nMWaveC[5];
            set => SetProperty(ref _nMWaveC[5], value);
        }

        [MeasuredParameter(Alias = "WaveLengthVII")]
        public int WaveLength7M
        {
            get => _nMWaveM[6];
            set => SetProperty(ref _nMWaveM[6], value);
        }

        [ConfigParameter(Alias = "WaveLengthVII")]
        public int WaveLength7C
        {
            get => _nMWaveC[6];
            set => SetProperty(ref _nMWaveC[6], value);
        }

        [MeasuredParameter(Alias = "WaveLengthVIII")]
        public int WaveLength8M
        {
            get => _nMWaveM[7];
            set => SetProperty(ref _nMWaveM[7], value);
        }

        [ConfigParameter(Alias = "WaveLengthVIII")]
        public int WaveLength8C
        {
            get => _nMWaveC[7];
            set => SetProperty(ref _nMWaveC[7], value);
        }

        /// <summary>
        /// Filter, ResponseTime, SamplingFrequency and the six flags have a single copy, so the
        /// value that is sent is also the one overwritten on read.
        /// </summary>
        [ConfigParameter(Alias = "Filter")]
        public FilterType Filter
        {
            get => _filter;
            set => SetProperty(ref _filter, value);
        }

        [ConfigParameter(Alias = "ResponseTime")]
        public float ResponseTime
        {
            get => _fResponseTime;
            set => SetProperty(ref _fResponseTime, value);
        }

        /// <summary>
        /// Worked out from the enum on every get, with no field of its own.
        /// </summary>
        [ConfigParameter(Alias = "Freq")]
        public double Freq => _ToDouble(_samplingFreq);

        [ConfigParameter(Alias = "SamplingFrequency")]
        public SamplingFreq SamplingFrequency
        {
            get => _samplingFreq;
            // Both names go to SetProperty because Freq's value follows this enum.
            set => SetProperty(ref _samplingFreq, value, "SamplingFrequency", "Freq");
        }

        [ConfigParameter(Alias = "MarkerZero")]
        public bool MarkerZero
        {
            get => _mkZero;
            set => SetProperty(ref _mkZero, value);
        }

        [ConfigParameter(Alias = "StartZero")]
        public bool StartZero
        {
            get => _stZero;
            set => SetProperty(ref _stZero, value);
        }

        [ConfigParameter(Alias = "StartChart")]
        public bool StartChart
        {
            get => _stChart;
            set => SetProperty(ref _stChart, value);
        }

        [ConfigParameter(Alias = "MarkerChart")]
        public bool MarkerChart
        {
            get => _mkChart;
            set => SetProperty(ref _mkChart, value);
        }

        [ConfigParameter(Alias = "MarkerLamp")]
        public bool MarkerLamp
        {
            get => _mkLamp;
            set => SetProperty(ref _mkLamp, value);
        }

        [ConfigParameter(Alias = "ReadyLampOff")]
        public bool ReadyLampOff
        {
            get => _rdyLampOff;
            set => SetProperty(ref _rdyLampOff, value);
        }
        #endregion

        #region Private fields
        /// <summary>
        /// Two ints carried only by the full 0x28/0x29 layout, placed between the plot types and
        /// ResponseTime. No property exposes them.
        /// </summary>
        private readonly int[] _nWz = new int[2];
        /// <summary>
        /// The codes _Serialize accepts. For any other code the body is empty, so Serialize emits
        /// only the base part and padding. 0x46, 0x47, 0x49 and 0x51 have branches in _Serialize,
        /// but no constructor in this class sets them.
        /// </summary>
        private readonly byte[] _allowedPackets =
        {
            0x28, 0x29, 0x48, 0x39, 0x42, 0x33, 0x43, 0x34,
            0x44, 0x35, 0x45, 0x36, 0x46, 0x37, 0x51, 0x52,
            0x49, 0x3A, 0x47, 0x38
        };

        private FilterType _filter;
        private float _fResponseTime;
        private SamplingFreq _samplingFreq;

        /// <summary>
        /// Two-slot arrays hold group 1 at index 0 and group 2 at index 1. The M arrays hold what
        /// is streamed; the C arrays hold what callers configure.
        /// </summary>
        private readonly float[] _thresholdM = new float[2];
        private readonly float[] _thresholdC = new float[2];
        private readonly int[] _nPeakWidthM = new int[2];
        private readonly int[] _nPeakWidthC = new int[2];
        private readonly int[] _nSwOutC = new int[2];
        private readonly int[] _nSwOutM = new int[2];
        private readonly int[] _nSwChC = new int[2];
        private readonly int[] _nSwChM = new int[2];
        /// <summary>
        /// Like _nWz, these three ints and _fDriftMax travel only in the full 0x28/0x29 layout and
        /// have no property.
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
        /// Eight wavelength slots, indices 0 to 7, behind WaveLength1 to WaveLength8.
        /// </summary>
        private readonly int[] _nMWaveM = new int[8];
        private readonly int[] _nMWaveC = new int[8];
        #endregion

        #region Private methods
        /// <summary>
        /// Runs only when writing. For each group the current code covers, it copies the configured
        /// values into the M fields that _Serialize streams. Code 0x29 matches all five blocks, so
        /// a full write refreshes every group, while 0x33 touches only switch group 1. Read codes
        /// match no block, so writing a read packet sends whatever the M fields already hold.
        /// </summary>
        private void _BeforeSerialize(WriterWrapper writerWrapper)
        {
            var code = ((IPacket) this).Code;
            if (0x29 == code || 0x33 == code)
            {
                Threshold1M = Threshold1C;
                ThresholdPeakWidth1M = ThresholdPeakWidth1C;
                StartDelay1M = StartDelay1C;
                StopDelay1M = StopDelay1C;
                PulseWidth1M = PulseWidth1C;
                DARefChannel1M = DARefChannel1C;
                OutType1M = OutType1C;
            }

            if (0x29 == code || 0x34 == code)
            {
                Threshold2M = Threshold2C;
                ThresholdPeakWidth2M = ThresholdPeakWidth2C;
                StartDelay2M = StartDelay2C;
                StopDelay2M = StopDelay2C;
                PulseWidth2M = PulseWidth2C;
                DARefChannel2M = DARefChannel2C;
                OutType2M = OutType2C;
            }

            if (0x29 == code || 0x35 == code)
            {
                DAIWaveLengthM = DAIWaveLengthC;
                DAIScaleM = DAIScaleC;
                DAIOffsetM = DAIOffsetC;
                DAIPlotTypeM = DAIPlotTypeC;
            }

            if (0x29 == code || 0x36 == code)
            {
                DAIIWaveLengthM = DAIIWaveLengthC;
                DAIIScaleM = DAIIScaleC;
                DAIIOffsetM = DAIIOffsetC;
                DAIIPlotTypeM = DAIIPlotTypeC;
            }

            // Code 0x39 sends all eight wavelengths, and so does 0x29 through the shared
            // wavelength branch in _Serialize.
            if (0x29 == code || 0x39 == code)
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
        /// Mirror of _BeforeSerialize for reading. Once the M fields are filled from the stream,
        /// each group the read code covers is copied into its C fields, so C reflects the last
        /// values received. Code 0x28 matches all five blocks. Write codes match none, so
        /// deserializing a packet with a write code leaves C untouched.
        /// </summary>
        private void _AfterDeserialize(ReaderWrapper readerWrapper)
        {
            var code = ((IPacket) this).Code;
            // Count is inherited and goes up once per deserialized packet, whatever its code.
            Count++;

            // 0x42 refreshes only switch group 1. The whole-block read 0x28 refreshes it together
            // with the other groups below.
            if (0x28 == code || 0x42 == code)
            {
                Threshold1C = Threshold1M;
                ThresholdPeakWidth1C = ThresholdPeakWidth1M;
                StartDelay1C = StartDelay1M;
                StopDelay1C = StopDelay1M;
                PulseWidth1C = PulseWidth1M;
                DARefChannel1C = DARefChannel1M;
                OutType1C = OutType1M;
            }

            if (0x28 == code || 0x43 == code)
            {
                Threshold2C = Threshold2M;
                ThresholdPeakWidth2C = ThresholdPeakWidth2M;
                StartDelay2C = StartDelay2M;
                StopDelay2C = StopDelay2M;
                PulseWidth2C = PulseWidth2M;
                DARefChannel2C = DARefChannel2M;
                OutType2C = OutType2M;
            }

            if (0x28 == code || 0x44 == code)
            {
                DAIWaveLengthC = DAIWaveLengthM;
                DAIScaleC = DAIScaleM;
                DAIOffsetC = DAIOffsetM;
                DAIPlotTypeC = DAIPlotTypeM;
            }

            if (0x28 == code || 0x45 == code)
            {
                DAIIWaveLengthC = DAIIWaveLengthM;
                DAIIScaleC = DAIIScaleM;
                DAIIOffsetC = DAIIOffsetM;
                DAIIPlotTypeC = DAIIPlotTypeM;
            }

            // 0x48 is the wavelength-only read. The C wavelengths change only here, apart from
            // direct sets and the WriteMWaves copy in the constructor.
            if (0x28 == code || 0x48 == code)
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
        /// Maps each enum member to its rate in hertz for the Freq property.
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
                // Values outside the enum fall through to 1 Hz. For example, (SamplingFreq)12
                // gives 1.0, the same as Freq1Hz.
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Each AsSingle call pairs a getter with a setter for one value, so one call sequence
        /// defines the layout for both directions. The order of the if blocks is part of the wire
        /// order. For 0x28 or 0x29 several blocks run in turn: the 26-value block, the eight
        /// wavelengths, the sampling rate, three reference ints, three flags, the drift limit, then
        /// three more flags.
        /// </summary>
        private void _Serialize(Wrapper wrapper)
        {
            var bCode = (byte)((IPacket)this).Code;

            // A code outside the list returns before any copying, so neither _BeforeSerialize nor
            // _AfterDeserialize runs and nothing is streamed here.
            if (!_allowedPackets.Contains(bCode))
                return;

            // The copy into M has to come before the AsSingle calls below read the M getters.
            // Otherwise a write would send stale M values.
            var rw = wrapper as WriterWrapper;
            if (rw != null)
                _BeforeSerialize(rw);

            // 40 and 41 are 0x28 and 0x29. This block interleaves the two switch groups and the
            // two DA groups field by field (Threshold1, Threshold2, ThresholdPeakWidth1, and so
            // on). The full layout is therefore not the per-group layouts joined end to end.
            if (40 == bCode || 41 == bCode)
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
                // Both _nWz slots come after the plot types and before ResponseTime in the full
                // layout.
                wrapper.AsSingle(() => _nWz[0], v => _nWz[0] = v);
                wrapper.AsSingle(() => _nWz[1], v => _nWz[1] = v);
                wrapper.AsSingle(() => ResponseTime, v => ResponseTime = v);
                // The enum is streamed as its number in float form. On read, Convert.ToInt32
                // rounds to the nearest integer, so 2.0 gives Bessel.
                wrapper.AsSingle(() => (float) Filter,
                    v => Filter = (FilterType) Convert.ToInt32(v));
            }

            // Each group's read code and write code share one layout, here the seven
            // switch-group-1 values for 0x42 and 0x33.
            if (0x42 == bCode || 0x33 == bCode)
            {
                wrapper.AsSingle(() => Threshold1M, v => Threshold1M = v);
                wrapper.AsSingle(() => ThresholdPeakWidth1M, v => ThresholdPeakWidth1M = v);
                wrapper.AsSingle(() => StartDelay1M, v => StartDelay1M = v);
                wrapper.AsSingle(() => StopDelay1M, v => StopDelay1M = v);
                wrapper.AsSingle(() => PulseWidth1M, v => PulseWidth1M = v);
                wrapper.AsSingle(() => DARefChannel1M, v => DARefChannel1M = v);
                wrapper.AsSingle(() => OutType1M, v => OutType1M = v);
            }

            // Switch group 2 repeats the group-1 field order at index 1, for 0x43 and 0x34.
            if (0x43 == bCode || 0x34 == bCode)
            {
                wrapper.AsSingle(() => Threshold2M, v => Threshold2M = v);
                wrapper.AsSingle(() => ThresholdPeakWidth2M, v => ThresholdPeakWidth2M = v);
                wrapper.AsSingle(() => StartDelay2M, v => StartDelay2M = v);
                wrapper.AsSingle(() => StopDelay2M, v => StopDelay2M = v);
                wrapper.AsSingle(() => PulseWidth2M, v => PulseWidth2M = v);
                wrapper.AsSingle(() => DARefChannel2M, v => DARefChannel2M = v);
                wrapper.AsSingle(() => OutType2M, v => OutType2M = v);
            }

            // The four DA group 1 values, in the same order _BeforeSerialize and _AfterDeserialize
            // copy them.
            if (0x44 == bCode || 0x35 == bCode)
            {
                wrapper.AsSingle(() => DAIWaveLengthM, v => DAIWaveLengthM = v);
                wrapper.AsSingle(() => DAIScaleM, v => DAIScaleM = v);
                wrapper.AsSingle(() => DAIOffsetM, v => DAIOffsetM = v);
                wrapper.AsSingle(() => DAIPlotTypeM, v => DAIPlotTypeM = v);
            }

            if (0x45 == bCode || 0x36 == bCode)
            {
                wrapper.AsSingle(() => DAIIWaveLengthM, v => DAIIWaveLengthM = v);
                wrapper.AsSingle(() => DAIIScaleM, v => DAIIScaleM = v);
                wrapper.AsSingle(() => DAIIOffsetM, v => DAIIOffsetM = v);
                wrapper.AsSingle(() => DAIIPlotTypeM, v => DAIIPlotTypeM = v);
            }

            // The full codes send the wavelengths right after the 26-value block; 0x48 and 0x39
            // send them alone.
            if (0x48 == bCode || 0x39 == bCode || 0x28 == bCode || 0x29 == bCode)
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

            // 70 is 0x46 and pairs with the single-value code 0x37.
            if (70 == bCode || 0x37 == bCode)
            {
                wrapper.AsSingle(() => ResponseTime, v => ResponseTime = v);
            }

            // 71 is 0x47 and pairs with the single-value code 0x38. The layout matches the filter
            // entry at the end of the full block.
            if (71 == bCode || 0x38 == bCode)
            {
                wrapper.AsSingle(() => (float) Filter,
                    v => Filter = (FilterType) Convert.ToInt32(v));
            }

            // 73 is 0x49. The full codes, 0x3a and 0x49 all carry the sampling rate as one float.
            // In the full layout it follows the wavelengths.
            if (73 == bCode || 0x28 == bCode || 0x3a == bCode || 0x29 == bCode)
            {
                // The read value goes through the SamplingFrequency setter, and Freq is then named
                // once more.
                wrapper.AsSingle(() => (float)SamplingFrequency,
                    v => { SamplingFrequency = (SamplingFreq) Convert.ToInt32(v);
                        RaisePropertyChanged("Freq"); });
            }

            // These three ints appear only for the full codes, after the sampling rate.
            if (0x28 == bCode || 0x29 == bCode)
            {
                wrapper.AsSingle(() => _nReference, v => _nReference = v);
                wrapper.AsSingle(() => _nCompDrift, v => _nCompDrift = v);
                wrapper.AsSingle(() => _nRefWl, v => _nRefWl = v);
            }

            // The first flag trio. 0x51 and 0x52 also send it, as the first three of their six
            // values.
            if (0x28 == bCode || 0x29 == bCode || 0x51 == bCode || 0x52 == bCode)
            {
                wrapper.AsSingle(() => MarkerZero, v => MarkerZero = v);
                wrapper.AsSingle(() => StartZero, v => StartZero = v);
                wrapper.AsSingle(() => StartChart, v => StartChart = v);
            }

            // The drift limit sits between the two flag trios. In the full layout the six flags
            // are therefore split, whereas 0x51 and 0x52 send them back to back.
            if (0x28 == bCode || 0x29 == bCode)
            {
                wrapper.AsSingle(() => _fDriftMax, v => _fDriftMax = v);
            }

            if (0x28 == bCode || 0x29 == bCode || 0x51 == bCode || 0x52 == bCode)
            {
                wrapper.AsSingle(() => MarkerChart, v => MarkerChart = v);
                wrapper.AsSingle(() => MarkerLamp, v => MarkerLamp = v);
                wrapper.AsSingle(() => ReadyLampOff, v => ReadyLampOff = v);
            }

            // Runs after every field has been read, so the M values copied into C are the ones
            // just received.
            ReaderWrapper rr = wrapper as ReaderWrapper;
            if (rr != null)
                _AfterDeserialize(rr);
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Base part first, then the parameter body, then padding, so writing and reading both
        /// cover the stream up to position 824.
        /// </summary>
        public override void Serialize(Wrapper wrapper)
        {
            base.Serialize(wrapper);

            _Serialize(wrapper);
            // Padding is 824 minus the current Position. For example, a Position of 200 after the
            // body gives 624 bytes. A code rejected by _allowedPackets leaves a larger gap,
            // because no body was streamed.
            int padSize = (int)(824L - wrapper.Position);
            // When writing, new byte[padSize] supplies zero bytes. When reading, the empty setter
            // discards the padding.
            wrapper.AsBytes(padSize, () => new byte[padSize], v => { });
        }
        #endregion
    }
}
