/*
 * Discovery request sent by broadcast. Its Serialize writes no body fields, so the datagram is
 * only the header with Id 0x01 plus the checksum byte that WritePacket appends.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.UsrManagement
{
    class SearchCommandPacket : NotifyPropertyChanged, IPacket<byte>
    {
        public static string CommandPropertyName = nameof(Command);
        const byte ID = 0x01;

        /// <summary>
        /// Computed once during type initialization by measuring a fresh instance.
        /// </summary>
        private static readonly byte MAXLength = new Lazy<byte>(() => new SearchCommandPacket().Length()).Value;

        private byte _command;

        public void Serialize(Wrapper wrapper)
        {
        }

        public byte Command
        {
            get { return _command; }
            set { SetProperty(ref _command, value, CommandPropertyName); }
        }

        public byte Id => ID;
        public byte MaxLength => MAXLength;

        public event EventHandler Updated;
    }
}
