/*
 * Holds two status bytes, Periphery and Crash, with change notification. Serialize reads or writes
 * them in that order through the wrapper. After a read it fires Updated for any subscribers.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using System;

namespace Rennodex.Panel.PassiveDevices.PyrolyticEvaporator
{
    public class DevicePacket : NotifyPropertyChanged, IPacket<byte>
    {
        private const byte Id = 0x02;
        /// <summary>
        /// Id is implemented explicitly, so the value 0x02 can be reached only through an
        /// IPacket&lt;byte&gt; reference. Inside the class, the name Id refers to the private
        /// constant.
        /// </summary>
        byte IPacket<byte>.Id => Id;
        public byte MaxLength { get; private set; }

        public event EventHandler Updated;
        public const string PeripheryPropertyName = "Periphery";
        private byte _periphery;

        public const string CrashPropertyName = "Crash";
        private byte _crash;

        public byte Periphery
        {
            get { return _periphery; }
            set { SetProperty(ref _periphery, value, PeripheryPropertyName); }
        }

        public byte Crash
        {
            get { return _crash; }
            set { SetProperty(ref _crash, value, CrashPropertyName); }
        }

        /// <summary>
        /// The byte layout is Periphery and then Crash. The event fires only for a ReaderWrapper
        /// that has a handler attached, and only after both fields are assigned.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Periphery, (b) => Periphery = b);
            wrapper.AsByte(() => Crash, (b) => Crash = b);

            //обновление виклом сторонних сервисов
            if (wrapper is ReaderWrapper && this.Updated != null) this.Updated(this, new EventArgs());
        }
    }
}
