/*
 * Carries a command byte and a four-byte version array, both with change notification. Serialize
 * moves the command and then the version through the wrapper, in that order. After a read it
 * raises Updated, so listeners see both fields already filled in.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using System;

namespace Rennodex.Panel.PassiveDevices.PyrolyticEvaporator
{
    public class DeviceCommandPacket : NotifyPropertyChanged, IPacket<byte>
    {
        private const byte ID = 0x01;

        public void Serialize(Wrapper wrapper)
        {
            // The order of these two calls is the packet layout: one command byte, then four
            // version bytes.
            wrapper.AsByte(() => Command, (b) => Command = b);
            wrapper.AsBytes(4, () => Version, bytes => Version = bytes);
            // Updated is raised only when the wrapper is a ReaderWrapper. This means listeners
            // hear only about data that has come in, not about data being written out.
            if (wrapper is ReaderWrapper)
            {
                RaiseUpdated();
            }
        }
        public const string CommandPropertyName = "Command";
        private byte _command;

        public const string VersionPropertyName = "Version";
        private byte[] _version;

        public byte Command
        {
            get { return _command; }
            set { SetProperty(ref _command, value, CommandPropertyName); }
        }

        public byte[] Version
        {
            get { return _version; }
            set { SetProperty(ref _version, value, VersionPropertyName); }
        }

        public byte Id => ID;
        public byte MaxLength { get; private set; }

        public event EventHandler Updated;

        /// <summary>
        /// The method is virtual so that a subclass can change or add to the notification. The
        /// null-conditional call does nothing when no handler is attached.
        /// </summary>
        protected virtual void RaiseUpdated()
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }
    }
}
