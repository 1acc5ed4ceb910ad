/*
 * Carries a pump's model string and version number as a packet that binds both fields through the
 * Wrapper. Its code, identifier and maximum length are reachable only through the explicit
 * interface members.
 */
using System;
using System.Diagnostics;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Pumps9010
{
    internal class InformPacket : NotifyPropertyChanged, IPacket
    {
        private readonly string _id;
        private string _model;
        /// <summary>
        /// A newly created packet reports version 100 until serialization or a caller sets another
        /// value.
        /// </summary>
        private uint _version = 100;

        uint IPacket.Code
        {
            get { return 590080u; }
        }

        long IPacket.MaxLength
        {
            get { return MaxLength.Value; }
        }

        string IComposite.Id
        {
            get { return _id; }
        }

        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            // No Seek is issued, so Model and then Version follow each other from the wrapper's
            // current position. Model is bound with 32 as its size argument, and the uint Version
            // is bound through AsInt32.
            wrapper.AsString(32, () => Model, v => Model = v);
            wrapper.AsInt32(() => Version, v => Version = v);
        }

        [IgnoreParameter]
        public string Model
        {
            get { return _model; }
            set { SetProperty(ref _model, value); }
        }

        [IgnoreParameter]
        public uint Version
        {
            get { return _version; }
            set { SetProperty(ref _version, value); }
        }

        public InformPacket(string id = "InformPacket")
        {
            Debug.Assert(id != null);
            _id = id;
        }

        private static readonly Lazy<long> MaxLength = new Lazy<long>(() => new InformPacket().Length());
    }
}
