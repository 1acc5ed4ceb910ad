/*
 * Carries the device model name and a version number, serialized in that order through the
 * Wrapper. A new instance starts with Version 100 and a null Model.
 */
using System;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Uvc9020
{
    internal class InformPacket : NotifyPropertyChanged, IPacket
    {
        private readonly string _id;

        private static readonly Lazy<long> MaxLength = new Lazy<long>(() => new InformPacket().Length());

        uint IPacket.Code => 590336;

        long IPacket.MaxLength => MaxLength.Value;

        string IComposite.Id => _id;

        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            // Model is given a fixed length argument of 32, whatever the actual string is.
            wrapper.AsString(32, () => Model, v => Model = v);
            wrapper.AsInt32(() => Version, v => Version = v);
        }

        private string _model;

        public string Model
        {
            get { return _model; }
            set { SetProperty(ref _model, value); }
        }

        /// <summary>
        /// A default-built instance, including the one used to measure MaxLength, carries this
        /// value instead of zero.
        /// </summary>
        private uint _version = 100;

        public uint Version
        {
            get { return _version; }
            set { SetProperty(ref _version, value); }
        }

        public InformPacket(string id = "InformPacket")
        {
            _id = id;
        }
    }
}
