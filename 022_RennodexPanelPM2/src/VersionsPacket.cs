/*
 * Carries an index byte and a version string sent as 20 ASCII bytes, and raises Updated after a
 * read.
 */
using System;
using System.Text;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2
{
	public class VersionsPacket : NotifyPropertyChanged, IPacket<byte>
    {
        protected const byte Id = 0x52;
		/// <summary>
		/// Twenty spaces, so the default instance used to compute MaxLength has the full 20 bytes.
		/// </summary>
		private string _version = "                    ";
		private byte _index;

		public VersionsPacket() : base()
        {
        }
		public byte Index { get => _index; set => SetProperty(ref _index, value); }
		public string Version { get => _version; set => SetProperty(ref _version, value); }

		public void Serialize(Wrapper wrapper)
        {
			wrapper.AsByte(() => Index, b => Index = b);
			// Version is encoded to ASCII bytes for writing, and the 20 bytes read are decoded
			// back into Version. Characters outside ASCII encode as '?'.
			wrapper.AsBytes(20, () => Encoding.ASCII.GetBytes(Version), bytes => Version = Encoding.ASCII.GetString(bytes));

			if(wrapper is ReaderWrapper)
            {
				PacketHelper.RaiseUpdated(Updated, this);
			}
		}

		public event EventHandler? Updated;

		byte IPacket<byte>.Id => Id;
		byte IPacket<byte>.MaxLength => MaxLength;

		private static readonly byte MaxLength = new Lazy<byte>(() => new VersionsPacket().Length()).Value;
	}
}
