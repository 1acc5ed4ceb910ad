/*
 * Makes an array of per-pump packets look like one packet. PacketBase re-raises every source's
 * property changes under the same name, reads values from the first source only, and writes values
 * to every source. InfoPacketI exposes DeviceId and Serial in this way. InfoPacketII has the same
 * members and is a separate type, which Device fills with pump 1's packet.
 */
using Rennodex.Panel.Common.Helpers;
using NotifyPropertyChanged = Rennodex.VirtualChromatograph.Common.Helpers.NotifyPropertyChanged;
using Rennodex.VirtualChromatograph.Rennodex.Pump;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using System;
using System.ComponentModel;

namespace Rennodex.VirtualChromatograph.Rennodex.MultiplePump
{
    class PacketBase<T> : NotifyPropertyChanged where T : NotifyPropertyChanged
    {
        public PacketBase(T[] source)
        {
            Source = source;

            foreach(var s in source)
            {
                s.PropertyChanged += SourcePropertyChanged;
            }
        }

        /// <summary>
        /// The property name passes through unchanged, so listeners cannot tell which source raised
        /// it.
        /// </summary>
        protected virtual void SourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(new string[] { e.PropertyName });
        }

        /// <summary>
        /// Only Source[0] is read, and an empty source array would throw here.
        /// </summary>
        protected VT GetValue<VT>(Func<T, VT> getter)
        {
            return getter(Source[0]);
        }

        /// <summary>
        /// The value is applied to each source in array order.
        /// </summary>
        protected void SetValue<VT>(Action<T, VT> action, VT value)
        {
            Source.ProcessAll(s => action(s, value));
        }

        protected T[] Source { get; set; }
    }

    class InfoPacketI : PacketBase<InfoPacket>
    {
        [MeasuredParameter(Alias = "DeviceId")]
        public byte DeviceId
        {
            get
            {
                return GetValue(packet => packet.DeviceId);
            }
            set
            {
                SetValue((p, v) => p.DeviceId = v, value);
            }
        }

        [MeasuredParameter]
        public ushort Serial
        {
            get
            {
                return GetValue(packet => packet.Serial);
            }
            set
            {
            }
        }

        public InfoPacketI(InfoPacket[] source) : base(source)
        {
        }
    }

    /// <summary>
    /// Adds no members. Only its type differs from InfoPacketI, which lets the two info objects in
    /// Device's parameter list be told apart.
    /// </summary>
    class InfoPacketII : InfoPacketI
    {
        public InfoPacketII(InfoPacket[] source) : base(source)
        {
        }
    }
}
