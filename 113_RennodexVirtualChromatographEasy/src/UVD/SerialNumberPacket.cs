/*
 * Reads or writes an eight-byte ASCII serial number. Serialize exchanges the raw buffer and then
 * rebuilds SerialNumber from whichever buffer it ends up holding.
 */
using System;
using System.Text;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
    internal class SerialNumberPacket : NotifyPropertyChanged, IPacket<byte>, IBinarySerializable
    {
        #region Constants

        public static string SerialNumberPropertyName = "SerialNumber";

        internal const byte ID = 0x57;

        #endregion

        #region Methods

        public void Serialize(Wrapper wrapper)
        {
            // Exactly eight bytes are exchanged in either direction.
            var bytes = new byte[8];
            // The read callback stores the buffer that was read, so on read the string is decoded
            // from the received bytes.
            wrapper.AsBytes(bytes.Length, () => bytes, bytes1 => bytes = bytes1);
            // Encoding.ASCII keeps zero padding as NUL characters and turns bytes above 0x7F into
            // '?', so eight bytes give eight characters.
            SerialNumber = Encoding.ASCII.GetString(bytes);
        }

        #endregion

        #region IPacket<byte> Members

        public byte Id { get; set; }

        public byte MaxLength { get; set; }

        public event EventHandler Updated;

        #endregion

        #region Properties & Indexers

        private string _serialNumber;

        public string SerialNumber
        {
            get { return _serialNumber; }

            set { SetProperty(ref _serialNumber, value, SerialNumberPropertyName); }
        }

        #endregion
    }
}
