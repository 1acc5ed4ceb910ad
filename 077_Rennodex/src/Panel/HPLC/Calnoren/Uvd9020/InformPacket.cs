/*
 * Carries the device's model text and version number and maps them to and from binary. The model
 * comes first as a fixed 32-wide string, then the version as a 32-bit integer. Updated is raised
 * only after a read.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020
{
    public class InformPacket : NotifyPropertyChanged, IPacket
    {
        private readonly string _id;
        /// <summary>
        /// A fresh instance, including the one that MaxLength is measured from, starts at version
        /// 100.
        /// </summary>
        private uint _version = 100;
        private string _model;

        public InformPacket(string id = nameof(InformPacket)) => _id = id;

        private static readonly Lazy<long> MaxLength = new(() => new InformPacket().Length());

        public string Model
        {
            get => _model;
            set => SetProperty(ref _model, value);
        }

        public uint Version
        {
            get => _version;
            set => SetProperty(ref _version, value);
        }

        #region IPacket members

        uint IPacket.Code => 590336u;

        long IPacket.MaxLength => MaxLength.Value;

        string IComposite.Id => _id;

        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            // The fixed width keeps the packet length the same whatever Model holds.
            wrapper.AsString(32, () => Model, v => Model = v);
            wrapper.AsInt32(() => Version, v => Version = v);
            if (wrapper is ReaderWrapper)
            {
                RaiseUpdated();
            }
        }

        public event Action<IPacket> Updated;

        private void RaiseUpdated() => Updated?.Invoke(this);

        #endregion //IPacket members
    }
}
