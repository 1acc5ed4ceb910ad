/*
 * Presents one channel's settings and live state as properties, tied to three packets. These are a
 * shared config packet holding Start entries per channel, plus a settings packet and a state
 * packet built here for that channel. All three raise Updated into one handler, and the
 * PropertyMapper, keyed by sender, picks the maps that copy packet fields into properties.
 * TransferConfig and TransferMode run the maps the other way, writing this channel's Start entry
 * or the settings packet. Each Wrong property compares an assigned value with its measured one
 * while the instrument's first stage is not None.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Common.Primitives;

namespace Rennodex.Panel.PM2.Model
{
    internal class Hss : NotifyPropertyChanged, INamedDevice<byte>, IConfigDevice, IModeDevice<byte>
    {
        public Hss(Instrument instrument, byte channel, ConfigPacket configPacket)
        {
            _instrument = instrument;

            _configPacket = configPacket;
            // One handler serves all three packets, and the mapper picks the maps by sender, so
            // the handler needs no packet checks.
            _configPacket.Updated += PacketUpdated;

            // Both channel packets are created here with the constructor's channel, and only they
            // are yielded by Packets; the shared config packet is not listed.
            _hssPacket = new HssPacket { Channel = channel };
            _hssPacket.Updated += PacketUpdated;

            _hssStatePacket = new HssStatePacket() { Channel = channel };
            _hssStatePacket.Updated += PacketUpdated;

            _mapper[_configPacket].AddMap<Start>(
                s => Start = (int)s,
                () => (Start)Start,
                s => _configPacket.Starts[channel] = s,
                () => _configPacket.Starts[channel]);

            _mapper[_hssPacket].AddMap(d => Channel = d, () => Channel, d => _hssPacket.Channel = d, () => _hssPacket.Channel);
            // Counts and times are narrowed to ushort when written into the packet; the double
            // values pass through as they are.
            _mapper[_hssPacket].AddMap(d => InjectionsCount = d, () => InjectionsCount, d => _hssPacket.InjectionsCount = (ushort)d, () => _hssPacket.InjectionsCount);
            _mapper[_hssPacket].AddMap(d => ProbeTempAssigned = d, () => ProbeTempAssigned, d => _hssPacket.ProbeTemp = d, () => _hssPacket.ProbeTemp);
            _mapper[_hssPacket].AddMap(d => BlowingTime = d, () => BlowingTime, d => _hssPacket.BlowingTime = (ushort)d, () => _hssPacket.BlowingTime);
            _mapper[_hssPacket].AddMap(d => TapTempAssigned = d, () => TapTempAssigned, d => _hssPacket.TapTemp = d, () => _hssPacket.TapTemp);
            _mapper[_hssPacket].AddMap(d => SamplingTime = d, () => SamplingTime, d => _hssPacket.SamplingTime = (ushort)d, () => _hssPacket.SamplingTime);
            _mapper[_hssPacket].AddMap(d => Pressure1Assigned = d, () => Pressure1Assigned, d => _hssPacket.Pressure1 = d, () => _hssPacket.Pressure1);
            _mapper[_hssPacket].AddMap(d => Pressure2Assigned = d, () => Pressure2Assigned, d => _hssPacket.Pressure2 = d, () => _hssPacket.Pressure2);

            // The state packet's maps carry the measured side, while the settings packet's maps
            // carry the assigned side plus Channel.
            _mapper[_hssStatePacket].AddMap(d => ProbeTempMeasured = d, () => ProbeTempMeasured, d => _hssStatePacket.ProbeTemp = d, () => _hssStatePacket.ProbeTemp);
            _mapper[_hssStatePacket].AddMap(d => TapTempMeasured = d, () => TapTempMeasured, d => _hssStatePacket.TapTemp = d, () => _hssStatePacket.TapTemp);
            _mapper[_hssStatePacket].AddMap(d => ProcessedInjectionsCount = d, () => ProcessedInjectionsCount, d => _hssStatePacket.ProcessedInjectionsCount = d, () => _hssStatePacket.ProcessedInjectionsCount);
            _mapper[_hssStatePacket].AddMap(d => Pressure1Measured = d, () => Pressure1Measured, d => _hssStatePacket.Pressure1 = d, () => _hssStatePacket.Pressure1);
            _mapper[_hssStatePacket].AddMap(d => Pressure2Measured = d, () => Pressure2Measured, d => _hssStatePacket.Pressure2 = d, () => _hssStatePacket.Pressure2);
            
            _flatParams = new FlatParams<byte>(this, instrument);
        }

        #region Id

        private const string Id = "HSS";

        string INamedDevice<byte>.Id => Id;

        #endregion

        #region Properties

        [AssignedParameter]
        public int Start
        {
            get => _start;
            set => SetProperty(ref _start, value);
        }

        [MeasuredParameter]
        public byte Channel
        {
            get => _channel;
            set => SetProperty(ref _channel, value);
        }

        [AssignedParameter]
        public int InjectionsCount
        {
            get => _injectionsCount;
            set => SetProperty(ref _injectionsCount, value);
        }

        [AssignedParameter(Alias = "ProbeTemp")]
        public double ProbeTempAssigned
        {
            get => _probeTempAssigned;
            // The extra names let one assignment also notify the controlled and warning properties
            // computed from this value.
            set => SetProperty(ref _probeTempAssigned, value, "ProbeTempAssigned", "ProbeTempControlled", "ProbeTempWrong");
        }
        [ControlledParameter(Alias = "ProbeTemperature")]
        public double ProbeTempControlled => ProbeTempAssigned;

        [WarningParameter(Alias = "ProbeTemperature")]
        public bool ProbeTempWrong => _instrument.Stage[0] != InstrumentStage.None
                                      && Math.Abs((ProbeTempAssigned) - ProbeTempMeasured) > TempAccuracy;

        [AssignedParameter]
        public int BlowingTime
        {
            get => _blowingTime;
            set => SetProperty(ref _blowingTime, value);
        }

        [AssignedParameter(Alias = "TapTemp")]
        public double TapTempAssigned
        {
            get => _tapTempAssigned;
            set => SetProperty(ref _tapTempAssigned, value, "TapTempAssigned", "TapTempControlled", "TapTempWrong");
        }

        [ControlledParameter(Alias = "TapTemperature")]
        public double TapTempControlled => TapTempAssigned;

        [WarningParameter(Alias = "TapTemperature")]
        public bool TapTempWrong => _instrument.Stage[0] != InstrumentStage.None
                                      && Math.Abs(TapTempControlled - TapTempMeasured) > 1;
        [AssignedParameter]
        public int SamplingTime
        {
            get => _samplingTime;
            set => SetProperty(ref _samplingTime, value);
        }

        [MeasuredParameter(Alias = "ProbeTemperature")]
        public double ProbeTempMeasured
        {
            get => _probeTempMeasured;
            set
            {
                // Measured setters raise their own name and the dependent warning on every
                // assignment, even for an equal value, because the warning is only computed on
                // read.
                _probeTempMeasured = value;
                RaisePropertyChanged(nameof(ProbeTempMeasured));
                RaisePropertyChanged(nameof(ProbeTempWrong));
            }
        }

        [MeasuredParameter(Alias = "TapTemperature")]
        public double TapTempMeasured
        {
            get => _tapTempMeasured;
            set
            {
                _tapTempMeasured = value;
                RaisePropertyChanged(nameof(TapTempMeasured));
                RaisePropertyChanged(nameof(TapTempWrong));
            }
        }

        [AssignedParameter(Alias = "PressA")]
        public double Pressure1Assigned
        {
            get => _pressure1Assigned;
            set
            {
                SetProperty(ref _pressure1Assigned, value);
                RaisePropertyChanged(nameof(Pressure1Wrong));
                // After SetProperty, the warning and the controlled mirror are raised on every
                // assignment so that bound views re-read them.
                RaisePropertyChanged(nameof(Pressure1Controlled));
            }
        }

        [MeasuredParameter(Alias = "PressureA")]
        public double Pressure1Measured
        {
            get => _pressure1Measured;
            set
            {
                _pressure1Measured = value;
                RaisePropertyChanged(nameof(Pressure1Measured));
                RaisePropertyChanged(nameof(Pressure1Wrong));
            }
        }

        [ControlledParameter(Alias = "PressureA")]
        public double Pressure1Controlled => Pressure1Assigned;

        [WarningParameter(Alias = "PressureA")]
        public bool Pressure1Wrong => _instrument.Stage[0] != InstrumentStage.None
                                      && Math.Abs(Pressure1Assigned - Pressure1Measured) > 1;

        [AssignedParameter(Alias = "PressB")]
        public double Pressure2Assigned
        {
            get => _pressure2Assigned;
            set
            {
                SetProperty(ref _pressure2Assigned, value);
                RaisePropertyChanged(nameof(Pressure2Wrong));
                RaisePropertyChanged(nameof(Pressure2Controlled));
            }
        }

        [MeasuredParameter(Alias = "PressureB")]
        public double Pressure2Measured
        {
            get => _pressure2Measured;
            set
            {
                _pressure2Measured = value;
                RaisePropertyChanged(nameof(Pressure2Measured));
                RaisePropertyChanged(nameof(Pressure2Wrong));
            }
        }

        [ControlledParameter(Alias = "PressureB")]
        public double Pressure2Controlled => Pressure2Assigned;

        [WarningParameter(Alias = "PressureB")]
        public bool Pressure2Wrong => _instrument.Stage[0] != InstrumentStage.None
                                      && Math.Abs(Pressure2Assigned - Pressure2Measured) > 1;

        [MeasuredParameter(Alias = "P")]
        public int ProcessedInjectionsCount
        {
            get => _processedInjectionsCount;
            set => SetProperty(ref _processedInjectionsCount, value);
        }

        #endregion

        #region IDevice<byte> Members

        private void PacketUpdated(object sender, EventArgs e)
        {
            // Runs the owner-side maps registered for whichever packet raised the event.
            _mapper[sender].ToOwner();
        }

        public void Dispose()
        {
            // The config packet is shared, so its handler stays attached until this runs.
            _configPacket.Updated -= PacketUpdated;
            _hssPacket.Updated -= PacketUpdated;
            _hssStatePacket.Updated -= PacketUpdated;
        }

        /// <summary>
        /// This is an iterator: each enumeration yields the settings packet, then the state packet.
        /// </summary>
        public IEnumerable<IPacket<byte>> Packets
        {
            get
            {
                yield return _hssPacket;
                yield return _hssStatePacket;
            }
        }

        public FlatParams<byte> FlatParams => _flatParams;

        #endregion

        #region INumed Member

        public int Number => _number;

        #endregion

        #region Data

        private readonly Instrument _instrument;
        private readonly PropertyMapper _mapper = new PropertyMapper();
        private readonly FlatParams<byte> _flatParams;

        private int _number = 1; // only 1 hss is supported

        private readonly ConfigPacket _configPacket;
        private readonly HssPacket _hssPacket;
        private readonly HssStatePacket _hssStatePacket;

        private int _start;
        private byte _channel;
        private int _injectionsCount;
        private double _probeTempAssigned;
        private int _blowingTime;
        private double _tapTempAssigned;
        private int _samplingTime;
        private double _probeTempMeasured;
        private double _tapTempMeasured;
        private double _pressure1Assigned;
        private double _pressure1Measured;
        private double _pressure2Assigned;
        private double _pressure2Measured;
        private int _processedInjectionsCount;

        /// <summary>
        /// This tolerance applies only to the probe temperature check; the tap and pressure checks
        /// use a literal 1.
        /// </summary>
        private const double TempAccuracy = 1;

        #endregion

        public void TransferConfig()
        {
            // Writes only this channel's Start entry into the shared config packet.
            _mapper[_configPacket].ToMember();
        }

        public IEnumerable<IPacket<byte>> TransferMode()
        {
            // Because this method is an iterator, the mapper writes nothing until the caller
            // starts enumerating, so a caller that never enumerates sends no values into the
            // settings packet.
            _mapper[_hssPacket].ToMember();
            yield return _hssPacket;
        }
    }
}
