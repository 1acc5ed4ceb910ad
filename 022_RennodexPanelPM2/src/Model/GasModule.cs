/*
 * Turns two packet streams into bindable properties: version text from a shared versions packet,
 * and four voltage readings from a measured packet it builds itself. Each packet's Updated event
 * drives a handler that copies data into properties, and those properties raise change
 * notifications. Only the measured packet is exposed through Packets. Dispose must be called to
 * unhook both handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2.Model
{
    internal class GasModule : NotifyPropertyChanged, IDevice<byte>
    {
        public GasModule(IInstrument instrument, VersionsPacket versionsPacket)
        {
            _versionsPacket = versionsPacket;
            // This packet is created here, unlike the versions packet, so it is the only entry
            // added to _packets.
            _measuredPacket = new MeasuredPacket<SensorSample>(4) { Id = 30 };
            _packets.Add(_measuredPacket);

            _versionsPacket.Updated += VersionsPacketUpdated;
            _measuredPacket.Updated += PacketUpdated;

            FlatParams = new FlatParams<byte>(this, instrument);
        }

        private void VersionsPacketUpdated(object sender, EventArgs e)
        {
            // The versions packet is shared, so updates whose Index is not 16 are ignored and
            // leave Version unchanged.
            if (_versionsPacket.Index != 16)
                return;

            // Drops every character before the first 'v', so "fw v1.2" becomes "v1.2"; text with
            // no 'v' keeps no characters.
            Version = new string(_versionsPacket.Version.SkipWhile(c => c != 'v').ToArray());
        }

        private void PacketUpdated(object sender, EventArgs e)
        {
            // Samples are applied in order, so a later sample with the same Rrrrr overwrites an
            // earlier one in the same update.
            foreach (var sample in _measuredPacket.Samples)
            {
                // Samples whose Ttt is zero are skipped and change no property.
                if (sample.Ttt == 0)
                    continue;

                // Rrrrr values 0 to 3 pick the target voltage, and any other value is ignored.
                switch (sample.Rrrrr)
                {
                    case 0:
                        PressureSupportVoltage = sample.Value;
                        break;
                    case 1:
                        PressureGroundVoltage = sample.Value;
                        break;
                    case 2:
                        ConsumptionSupportVoltage = sample.Value;
                        break;
                    case 3:
                        ConsumptionGroundVoltage = sample.Value;
                        break;
                }
            }
        }

        public void Dispose()
        {
            // Unhooking matters most for the shared versions packet, whose event would otherwise
            // keep this module reachable and still updating.
            _measuredPacket.Updated -= PacketUpdated;
            _versionsPacket.Updated -= VersionsPacketUpdated;
        }

        #region Properties

        [MeasuredParameter]
        public string Version { get => _version; set => SetProperty(ref _version, value); }

        [MeasuredParameter]
        public double PressureSupportVoltage
        {
            get => _pressureSupportVoltage;
            // Unlike Version, the voltage setters raise PropertyChanged on every assignment, even
            // when the value is unchanged.
            set { _pressureSupportVoltage = value; RaisePropertyChanged(nameof(PressureSupportVoltage)); }
        }

        [MeasuredParameter]
        public double PressureGroundVoltage
        {
            get => _pressureGroundVoltage;
            set { _pressureGroundVoltage = value; RaisePropertyChanged(nameof(PressureGroundVoltage)); }
        }

        [MeasuredParameter]
        public double ConsumptionSupportVoltage
        {
            get => _consumptionSupportVoltage;
            set { _consumptionSupportVoltage = value; RaisePropertyChanged(nameof(ConsumptionSupportVoltage)); }
        }

        [MeasuredParameter]
        public double ConsumptionGroundVoltage
        {
            get => _consumptionGroundVoltage;
            set { _consumptionGroundVoltage = value; RaisePropertyChanged(nameof(ConsumptionGroundVoltage)); }
        }

        #endregion

        public IEnumerable<IPacket<byte>> Packets => _packets;
        public FlatParams<byte> FlatParams { get; private set; }

        #region Data

        private readonly List<IPacket<byte>> _packets = new List<IPacket<byte>>();
        private readonly VersionsPacket _versionsPacket;
        private readonly MeasuredPacket<SensorSample> _measuredPacket;

        private string _version;
        private double _pressureSupportVoltage;
        private double _pressureGroundVoltage;
        private double _consumptionSupportVoltage;
        private double _consumptionGroundVoltage;

        #endregion
    }
}
