/*
 * Models a sampling valve whose properties mirror fields of four shared packets through one
 * PropertyMapper. When a packet raises Updated, its values are copied into the properties
 * (ToOwner). TransferMode, TransferConfig and the Start setter copy property values back into the
 * packets (ToMember). Input power, power limit and output power are kept consistent with each
 * other inside their setters. Dispose detaches every handler the constructor attached and removes
 * the flat parameters from the instrument.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.PM2.Helpers;
using Math = System.Math;

namespace Rennodex.Panel.PM2.Model
{
    internal class SamplingValve : NotifyPropertyChanged, INamedDevice<byte>, IModeDevice<byte>, IConfigDevice
    {
        #region Поля

        private readonly IInstrument _instrument;

        private readonly TapsStatePacket _tapsStatePacket;
        /// <summary>
        /// Index of this valve's entry in the config packet's Starts collection, used by the Start
        /// map.
        /// </summary>
        internal readonly int _channel;

        private readonly TapsPacket _tapsPacket;
        private readonly PowerLimitingPacket _powerLimitingPacket;
        private readonly ConfigPacket _configPacket;

        private const string Id = "SamplingValve";

        /// <summary>
        /// Keyed by packet; each entry holds getter and setter pairs for the property (owner) side
        /// and the packet (member) side.
        /// </summary>
        private readonly PropertyMapper _mapper = new PropertyMapper();

        #endregion

        #region Конструктор

        public SamplingValve(IInstrument instrument, TapsStatePacket tapsStatePacket, int channel, TapsPacket tapsPacket, PowerLimitingPacket powerLimitingPacket, ConfigPacket configPacket)
        {
            _instrument = instrument;

            _tapsStatePacket = tapsStatePacket;
            _channel = channel;
            _tapsStatePacket.Updated += PacketUpdated;
            // Measured temperature comes from the taps state packet, while the assigned one comes
            // from the taps packet. Nothing here calls ToMember for the state packet, so this map
            // only fills the property.
            _mapper[_tapsStatePacket].AddMap(d => MeasuredTemperature = d, () => MeasuredTemperature, d => _tapsStatePacket.SamplingValveTemperature = d, () => _tapsStatePacket.SamplingValveTemperature);

            _tapsPacket = tapsPacket;
            _powerLimitingPacket = powerLimitingPacket;
            _configPacket = configPacket;
            _configPacket.Updated += PacketUpdated;
            _configPacket.StartChannelUpdated += StartChannelUpdated;
            // The packet value is cast to int for Start, and the member side casts the int back to
            // the Start type stored in Starts[channel].
            _mapper[_configPacket].AddMap(d => Start = (int)d, () => (Start)Start, d => _configPacket.Starts[channel] = d, () => _configPacket.Starts[channel]);

            _tapsPacket.Updated += PacketUpdated;
            _mapper[_tapsPacket].AddMap(d => AssignedTemperature = d, () => AssignedTemperature, d => _tapsPacket.SamplingValveTemperature = d, () => _tapsPacket.SamplingValveTemperature);
            // InjectionsCount is narrowed to ushort when written into the packet.
            _mapper[_tapsPacket].AddMap(d => InjectionsCount = d, () => InjectionsCount, d => _tapsPacket.InjectionsCount = (ushort)d, () => _tapsPacket.InjectionsCount);
            _mapper[_tapsPacket].AddMap(d => SamplingTime = d, () => SamplingTime, d => _tapsPacket.SamplingTime = d, () => _tapsPacket.SamplingTime);
            _mapper[_tapsPacket].AddMap(d => AnalysisTime = d, () => AnalysisTime, d => _tapsPacket.AnalysisTime = d, () => _tapsPacket.AnalysisTime);

            _powerLimitingPacket.Updated += PacketUpdated;
            // Both power maps read and write the same Powers[5] entry: its nominal power and its
            // limiting value.
            _mapper[_powerLimitingPacket].AddMap(d => InputPower = d, () => InputPower, d => _powerLimitingPacket.Powers[5].NominalPower = d, () => _powerLimitingPacket.Powers[5].NominalPower);
            _mapper[_powerLimitingPacket].AddMap(d => PowerLimit = d, () => PowerLimit, d => _powerLimitingPacket.Powers[5].Limiting = d, () => _powerLimitingPacket.Powers[5].Limiting);

            FlatParams = new FlatParams<byte>(this, instrument);
        }

        /// <summary>
        /// A start-channel change only refreshes the config-packet properties, which here is just
        /// Start.
        /// </summary>
        private void StartChannelUpdated(object sender, EventArgs e)
        {
            _mapper[_configPacket].ToOwner();
        }

        #endregion

        #region Измеренные параметры

        /// <summary>
        /// Отображаемая температура [Т,C]
        /// </summary>
        [MeasuredParameter(Alias = "Temperature")]
        public double MeasuredTemperature
        {
            get => _measuredTemperature;
            set
            {
                _measuredTemperature = value;
                // WrongTemp depends on this value, so its change is announced too.
                RaisePropertyChanged(nameof(MeasuredTemperature), nameof(WrongTemp));
            }
        }
        private double _measuredTemperature;

        #endregion

        #region Контролируемые параметры

        /// <summary>
        /// Has no field of its own; the AssignedTemperature setter raises its change notification.
        /// </summary>
        [ControlledParameter(Alias = "Temperature")]
        public double ControlledTemperature => AssignedTemperature;

        #endregion

        #region Назначаемые параметры

        /// <summary>
        /// Назначенная температура [Т,C]
        /// </summary>
        [AssignedParameter(Alias = "IsoTherm")]
        public double AssignedTemperature
        {
            get => _assignedTemperature;
            set
            {
                _assignedTemperature = value;
                // Notifies WrongTemp and ControlledTemperature as well, since both are derived
                // from this value.
                RaisePropertyChanged(nameof(AssignedTemperature), nameof(WrongTemp), nameof(ControlledTemperature));
            }
        }
        private double _assignedTemperature;

        #endregion
        #region Предупреждения

        /// <summary>
        /// Температура вне диапазона
        /// </summary>
        [WarningParameter(Alias = "Temperature")]
        public bool WrongTemp => Math.Abs(MeasuredTemperature - AssignedTemperature) > 1;

        #endregion

        [AssignedParameter]
        public int InjectionsCount
        {
            get => _injectionsCount;
            set => SetProperty(ref _injectionsCount, value);
        }
        private int _injectionsCount;

        [AssignedParameter]
        public double SamplingTime
        {
            get => _samplingTime;
            set => SetProperty(ref _samplingTime, value);
        }
        private double _samplingTime;

        [AssignedParameter]
        public double AnalysisTime
        {
            get => _analysisTime;
            set => SetProperty(ref _analysisTime, value);
        }
        private double _analysisTime;

        [AssignedParameter]
        public int InputPower
        {
            get => _inputPower;
            set
            {
                // OutPower is recomputed with integer division. For example, InputPower 250 and
                // PowerLimit 40 give 250 * 40 / 100 = 100.
                SetProperty(ref _inputPower, value);
                // The backing field is written directly so the OutPower setter does not recompute
                // PowerLimit from a truncated value.
                _outPower = value * PowerLimit / 100;
                RaisePropertyChanged("OutPower");
            }
        }
        private int _inputPower;

        [AssignedParameter]
        public int PowerLimit
        {
            get => _powerLimit;
            set
            {
                // Clamps to the percent range 0..100. For example, 120 becomes 100 and -5 becomes
                // 0.
                if (value < 0) value = 0;
                if (value > 100) value = 100;

                SetProperty(ref _powerLimit, value);
                // Uses the clamped value, so OutPower follows the stored limit and not the
                // requested one.
                _outPower = value * InputPower / 100;
                RaisePropertyChanged("OutPower");
            }
        }
        private int _powerLimit;

        [AssignedParameter]
        public int OutPower
        {
            get => _outPower;
            set
            {
                SetProperty(ref _outPower, value);
                // Inverse of the PowerLimit formula, also with integer division. For example,
                // OutPower 100 with InputPower 300 gives 33. A zero input gives 0 rather than
                // dividing by zero.
                _powerLimit = InputPower == 0 ? 0 : value * 100 / InputPower;
                RaisePropertyChanged("PowerLimit");
            }
        }
        private int _outPower;

        [AssignedParameter]
        public int Start
        {
            get => _start;
            set
            {
                // Only an actual change goes on: Starts[channel] is written, then KickUpdated is
                // called on the config packet.
                if (SetProperty(ref _start, value))
                {
                    _mapper[_configPacket].ToMember();
                    _configPacket.KickUpdated();
                }
            }
        }
        private int _start;

        /// <summary>
        /// All packets share this handler; the sender selects the matching mapper entry, so any
        /// packet not registered in the mapper has no entry here.
        /// </summary>
        private void PacketUpdated(object sender, EventArgs e)
        {
            _mapper[sender].ToOwner();
        }

        /// <summary>
        /// Undoes the constructor's subscriptions so the shared packets no longer hold this object
        /// through their events.
        /// </summary>
        public void Dispose()
        {
            _tapsStatePacket.Updated -= PacketUpdated;
            _tapsPacket.Updated -= PacketUpdated;
            _configPacket.Updated -= PacketUpdated;
            _configPacket.StartChannelUpdated -= StartChannelUpdated;
            _powerLimitingPacket.Updated -= PacketUpdated;
            foreach (var wrapper in FlatParams) _instrument.RemoveParam(wrapper);
        }

        #region Реализация Panel.Common.ParamsModelPresenter.IDevice<byte>

        /// <summary>
        /// The device exposes no packets of its own; the data travels in the shared packets
        /// instead.
        /// </summary>
        public IEnumerable<Panel.Common.ParamsModelPresenter.IPacket<byte>> Packets => new Panel.Common.ParamsModelPresenter.IPacket<byte>[0];

        public FlatParams<byte> FlatParams { get; private set; }

        #endregion

        #region Реализация Panel.Common.ParamsModelPresenter.INamedDevice<byte>

        string INamedDevice<byte>.Id => Id;

        /// <summary>
        /// Fixed device number.
        /// </summary>
        public int Number => 1;

        #endregion

        #region Реализация IModeDevice

        public IEnumerable<Panel.Common.ParamsModelPresenter.IPacket<byte>> TransferMode()
        {
            // Writes the assigned temperature, injections count, sampling time and analysis time
            // into the taps packet before it is returned as the one packet to send.
            _mapper[_tapsPacket].ToMember();
            return new Panel.Common.ParamsModelPresenter.IPacket<byte>[] { _tapsPacket };
        }

        #endregion

        #region Реализация IConfigDevice

        /// <summary>
        /// Fills the config and power-limiting packets from the properties but returns nothing, so
        /// sending them is left to the caller.
        /// </summary>
        public void TransferConfig()
        {
            _mapper[_configPacket].ToMember();
            _mapper[_powerLimitingPacket].ToMember();
        }

        #endregion
    }
}
