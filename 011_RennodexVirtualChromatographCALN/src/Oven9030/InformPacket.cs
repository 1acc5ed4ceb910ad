/*
 * Holds the device's identification reply, a model name and a version, and defines its binary
 * layout on the packet link. Serialize describes the layout as a 32-long string followed by a
 * 32-bit integer, read and written through the property setters so that changes raise
 * notifications. The packet code identifies it on the link, and its maximum length is measured
 * once from a default instance.
 */
using System;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Properties;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Oven9030
{
    internal class InformPacket : NotifyPropertyChanged, IPacket
    {
        private readonly string _id;
        private string _model;

        public InformPacket(string id = nameof(InformPacket))
        {
            _id = id;
        }

        uint IPacket.Code => 0x90300;

        /// <summary>
        /// Computed lazily from the serialized length of a fresh instance and shared by all
        /// instances.
        /// </summary>
        private static readonly Lazy<long> MaxLength = new Lazy<long>(() => new InformPacket().Length());

        long IPacket.MaxLength => MaxLength.Value;

        string IComposite.Id => _id;

        /// <summary>
        /// The field order here is the wire order, so reordering these calls changes the layout.
        /// </summary>
        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            wrapper.AsString(32, () => Model, s => Model = s);
            wrapper.AsInt32(() => Version, v => Version = v);
        }

        [InfoParameter]
        public string Model
        {
            get { return _model; }
            set { SetProperty(ref _model, value); }
        }

        private uint _version = 0x64;

        [InfoParameter]
        public uint Version
        {
            get { return _version; }
            set { SetProperty(ref _version, value); }
        }
    }
}
