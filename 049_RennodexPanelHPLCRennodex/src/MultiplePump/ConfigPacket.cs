/*
 * Presents several pump configuration packets as one editable object: each property reads from the
 * first packet in the array and writes the same value to all of them through PacketBase. Change
 * notifications from any underlying packet are raised again under the same property name, so a
 * view bound here refreshes when one pump's configuration changes.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.HPLC.Rennodex.Pump;
using System;

namespace Rennodex.Panel.HPLC.Rennodex.MultiplePump
{
    /// <summary>
    /// The generic argument is the single-pump ConfigPacket, so the wrapper and its elements share
    /// property names; PacketBase relies on that when it forwards PropertyChanged.
    /// </summary>
    public class ConfigPacket : PacketBase<Rennodex.Pump.ConfigPacket>
    {
        [ParamsModelPresenter.AssignedParameter]
        public double MaxPressure
        {
            // Reads the first packet only; if the pumps hold different maximum pressures, the
            // others are not shown.
            get => GetValue(packet => packet.MaxPressure);
            set => SetValue((p, v) => p.MaxPressure = v, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public double MinPressure
        {
            get => GetValue(packet => packet.MinPressure);
            set => SetValue((p, v) => p.MinPressure = v, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public double RinseInterval
        {
            get => GetValue(packet => packet.RinseInterval);
            set => SetValue((p, v) => p.RinseInterval = v, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public byte DefaultSwitchI
        {
            get => GetValue(packet => packet.DefaultSwitchI);
            set => SetValue((p, v) => p.DefaultSwitchI = v, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public byte DefaultSwitchII
        {
            get => GetValue(packet => packet.DefaultSwitchII);
            set => SetValue((p, v) => p.DefaultSwitchII = v, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public byte DefaultMarkOut
        {
            get => GetValue(packet => packet.DefaultMarkOut);
            set => SetValue((p, v) => p.DefaultMarkOut = v, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public double SleepModeTime
        {
            get => GetValue(packet => packet.SleepModeTime);
            set => SetValue((p, v) => p.SleepModeTime = v, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public UInt16 SleepModeFlow
        {
            get => GetValue(packet => packet.SleepModeFlow);
            set => SetValue((p, v) => p.SleepModeFlow = v, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public byte SaveSettings
        {
            get => GetValue(packet => packet.SaveSettings);
            set => SetValue((p, v) => p.SaveSettings = v, value);
        }

        /// <summary>
        /// The array must hold at least one packet, since every getter reads element 0; the base
        /// constructor subscribes to each element's events.
        /// </summary>
        public ConfigPacket(Rennodex.Pump.ConfigPacket[] source) : base(source)
        {
        }
    }
}
