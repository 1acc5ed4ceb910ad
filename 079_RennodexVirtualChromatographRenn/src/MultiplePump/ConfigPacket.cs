/*
 * Presents the configuration settings of several pump packets as one object. The constructor
 * passes the array of Pump.ConfigPacket to PacketBase. Every property forwards to the base's
 * GetValue or SetValue, passing a lambda that reads or assigns the member of the same name on one
 * Pump.ConfigPacket. The class declares no fields, so PacketBase decides what a getter returns and
 * which packets a setter writes.
 */
namespace Rennodex.VirtualChromatograph.Rennodex.MultiplePump
{
    class ConfigPacket : PacketBase<Pump.ConfigPacket>
    {
        /// <summary>
        /// Every property in this class carries ConfigParameter. Each takes its type from its
        /// lambda: double for pressures and times, byte for switches and flags, and ushort for
        /// SleepModeFlow.
        /// </summary>
        [Common.Attributes.ConfigParameter]
        public double MaxPressure
        {
            get
            {
                return GetValue(packet => packet.MaxPressure);
            }
            set
            {
                // The setter lambda takes the packet and the value as separate arguments instead
                // of capturing value, so SetValue is what applies the value to the packets.
                SetValue((p, v) => p.MaxPressure = v, value);
            }
        }
        [Common.Attributes.ConfigParameter]
        public double MinPressure
        {
            get
            {
                return GetValue(packet => packet.MinPressure);
            }
            set
            {
                SetValue((p, v) => p.MinPressure = v, value);
            }
        }
        [Common.Attributes.ConfigParameter]
        public double RinseInterval
        {
            get
            {
                return GetValue(packet => packet.RinseInterval);
            }
            set
            {
                SetValue((p, v) => p.RinseInterval = v, value);
            }
        }
        [Common.Attributes.ConfigParameter]
        public byte DefaultSwitchI
        {
            get
            {
                return GetValue(packet => packet.DefaultSwitchI);
            }
            set
            {
                SetValue((p, v) => p.DefaultSwitchI = v, value);
            }
        }
        [Common.Attributes.ConfigParameter]
        public byte DefaultSwitchII
        {
            get
            {
                return GetValue(packet => packet.DefaultSwitchII);
            }
            set
            {
                SetValue((p, v) => p.DefaultSwitchII = v, value);
            }
        }
        [Common.Attributes.ConfigParameter]
        public byte DefaultMarkOut
        {
            get
            {
                return GetValue(packet => packet.DefaultMarkOut);
            }
            set
            {
                SetValue((p, v) => p.DefaultMarkOut = v, value);
            }
        }
        [Common.Attributes.ConfigParameter]
        public double SleepModeTime
        {
            get
            {
                return GetValue(packet => packet.SleepModeTime);
            }
            set
            {
                SetValue((p, v) => p.SleepModeTime = v, value);
            }
        }
        /// <summary>
        /// SleepModeFlow is the only ushort setting here, so values outside 0 to 65535 need an
        /// explicit cast at the call site before they can be assigned.
        /// </summary>
        [Common.Attributes.ConfigParameter]
        public ushort SleepModeFlow
        {
            get
            {
                return GetValue(packet => packet.SleepModeFlow);
            }
            set
            {
                SetValue((p, v) => p.SleepModeFlow = v, value);
            }
        }
        /// <summary>
        /// SaveSettings is stored like any other byte setting, and nothing in this class acts on it
        /// when it is written.
        /// </summary>
        [Common.Attributes.ConfigParameter]
        public byte SaveSettings
        {
            get
            {
                return GetValue(packet => packet.SaveSettings);
            }
            set
            {
                SetValue((p, v) => p.SaveSettings = v, value);
            }
        }
        /// <summary>
        /// The array goes straight to PacketBase with no check here for null or empty input, so how
        /// those cases behave depends on the base constructor.
        /// </summary>
        public ConfigPacket(Pump.ConfigPacket[] source)
            : base(source)
        {
        }
    }
}
