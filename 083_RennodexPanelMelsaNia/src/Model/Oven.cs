/*
 * Models the oven. It owns a Heater for the oven heater type and maps its post-run time,
 * temperature and two channel flows onto a PostRunPacket through a PropertyMapper. PacketUpdated
 * applies those mappings to this object when a packet updates. TransferMode applies them to the
 * packet before yielding it for sending.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.MelsaNia.Helpers;

namespace Rennodex.Panel.MelsaNia.Model
{
    [DeviceAlias(Alias = "O")]
    class Oven : NotifyPropertyChanged, INamedDevice
    {
        private readonly PostRunPacket _postRunPacket;
        private readonly PostRunExtendPacket _postRunPacketEx;

        public Oven(Instrument instrument, InstrumentSettings settings)
        {
            Heater = new Heater(Heaters.Oven, instrument, settings);
            FlatParams = new FlatParams(this, instrument);

            _postRunPacket = new PostRunPacket();
            _postRunPacket.Updated += PacketUpdated;
            // PostRunTime is held here in minutes and in the packet in milliseconds. The outward
            // value is multiplied by 1000 and by 60 before the uint cast, so 2 becomes 120000. A
            // received value is divided back the same way.
            _mapper[_postRunPacket].AddMap(
                () => PostRunTime * 1000 * 60,
                i => PostRunTime = i / 1000 / 60,
                () => _postRunPacket.PostRunTime,
                i => _postRunPacket.PostRunTime = (uint) i
                );
            _mapper[_postRunPacket].AddMap(
                () => PostRunTemperature,
                i => PostRunTemperature = i,
                () => _postRunPacket.PostRunTemperature,
                i => _postRunPacket.PostRunTemperature = i
                );
            _mapper[_postRunPacket].AddMap(
                () => Channel1Flow,
                i => Channel1Flow = i,
                () => _postRunPacket.Channel1Flow,
                i => _postRunPacket.Channel1Flow = i
                );
            _mapper[_postRunPacket].AddMap(
                () => Channel2Flow,
                i => Channel2Flow = i,
                () => _postRunPacket.Channel2Flow,
                i => _postRunPacket.Channel2Flow = i
                );

            _postRunPacketEx = new PostRunExtendPacket();
            _postRunPacketEx.Updated += PacketUpdated;
        }
        

        /// <summary>
        /// One fixed oven: Id "O", matching the DeviceAlias, and Number 1.
        /// </summary>
        public string Id { get { return "O"; } }
        public int Number { get { return 1; } }

        /// <summary>
        /// Unhooks PacketUpdated from both packets listed in Packets.
        /// </summary>
        public void Dispose()
        {
            if (Packets != null)
                Packets.ProcessAll(p =>
                {
                    p.Updated -= PacketUpdated;
                });
        }

        /// <summary>
        /// Unlike Heater, no packet type is handled specially: the mappings of whichever packet
        /// raised Updated are applied to this object.
        /// </summary>
        private void PacketUpdated(object sender, EventArgs e)
        {
            _mapper[sender].ToOwner();
        }

        public IEnumerable<IPacket> Packets
        {
            get
            {
                yield return _postRunPacket;
                yield return _postRunPacketEx;
            }
        }

        #region Interfaces' members implementation

        public FlatParams FlatParams { get; private set; }

        #endregion

        public IEnumerable<IDevicePart> DeviceParts
        {
            get
            {
                yield return Heater;
            }
        }

        public bool IsReady { get { return true; } }

        public string HeaterPropertyName = "Heater";
        private Heater _heater;
        public Heater Heater
        {
            get { return _heater; }
            set
            {
                SetProperty(ref _heater, value, HeaterPropertyName);
            }
        }

        /// <summary>
        /// The oven has no configuration packets and returns null, not an empty sequence.
        /// </summary>
        public IEnumerable<IPacket> TransferConfig()
        {
            return null;
        }

        /// <summary>
        /// An iterator: ToMember runs only when the caller enumerates the result, so the packet
        /// carries the property values current at that moment, not at the call.
        /// </summary>
        public IEnumerable<IPacket> TransferMode()
        {
            _mapper[_postRunPacket].ToMember();
            yield return _postRunPacket;
        }

        public const string PostRunTimePropertyName = "PostRunTime";
        private double _postRunTime;

        public const string PostRunTemperaturePropertyName = "PostRunTemperature";
        private double _postRunTemperature;

        public const string Channel1FlowPropertyName = "Channel1Flow";
        private double _channel1Flow;

        public const string Channel2FlowPropertyName = "Channel2Flow";
        private double _channel2Flow;

        public const string Channel3FlowPropertyName = "Channel3Flow";
        private double _channel3Flow;
        /// <summary>
        /// Declared after the constructor but already set when the constructor runs, because field
        /// initializers run before the constructor body.
        /// </summary>
        readonly PropertyMapper _mapper = new PropertyMapper();

        [AssignedParameter]
        public double PostRunTime
        {
            get { return _postRunTime; }
            set { SetProperty(ref _postRunTime, value, PostRunTimePropertyName); }
        }

        [AssignedParameter]
        public double PostRunTemperature
        {
            get { return _postRunTemperature; }
            set { SetProperty(ref _postRunTemperature, value, PostRunTemperaturePropertyName); }
        }

        [AssignedParameter]
        public double Channel1Flow
        {
            get { return _channel1Flow; }
            set { SetProperty(ref _channel1Flow, value, Channel1FlowPropertyName); }
        }

        [AssignedParameter]
        public double Channel2Flow
        {
            get { return _channel2Flow; }
            set { SetProperty(ref _channel2Flow, value, Channel2FlowPropertyName); }
        }

        [AssignedParameter]
        public double Channel3Flow
        {
            get { return _channel3Flow; }
            set { SetProperty(ref _channel3Flow, value, Channel3FlowPropertyName); }
        }
    }
}
