/*
 * Base for commands whose body is an optional raw byte array: a subclass supplies only Id,
 * Serialize writes PayLoad unchanged, and MaxLength follows its size.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
    internal abstract class CommandPacket : NotifyPropertyChanged, IPacket<byte>, IBinarySerializable
    {
        #region Constants

        public static string PayLoadPropertyName = "PayLoad";

        #endregion

        #region Methods

        public void Serialize(Wrapper wrapper)
        {
            //if PayLoad is null or PayLoad length equal to zero then return
            if ((PayLoad?.Length ?? 0) == 0) return;
            //else serialize PAYLOAD as bytes array
            wrapper.AsBytes(PayLoad.Length, () => PayLoad, bytes => { });
        }

        #endregion

        #region IPacket<byte> Members

        /// <summary>
        /// Payload length plus four: an empty payload gives 4 and a one-byte payload gives 5.
        /// </summary>
        public byte MaxLength => (byte) ((PayLoad?.Length ?? 0) + 4);

        #region Field

        public event System.EventHandler Updated;

        #endregion

        #endregion

        #region Properties & Indexers

        public abstract byte Id { get; }

        private byte[] _payLoad;

        public byte[] PayLoad
        {
            get { return _payLoad; }

            set { SetProperty(ref _payLoad, value, PayLoadPropertyName); }
        }

        #endregion
    }
}
