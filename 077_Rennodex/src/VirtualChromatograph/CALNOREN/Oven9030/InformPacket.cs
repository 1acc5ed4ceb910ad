/*
 * Carries the Oven9030 model string and version number as the packet with code 0x90300. Serialize
 * moves both fields and, only when reading, raises Updated so listeners learn that fresh values
 * arrived.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Oven9030
{
    public class InformPacket : NotifyPropertyChanged, IPacket
    {
        private readonly string _id;
        private string _model;
        /// <summary>
        /// Stays at 100 until a read replaces it.
        /// </summary>
        private uint _version = 100;

        uint IPacket.Code => 0x90300;
        public event Action<IPacket> Updated;

        long IPacket.MaxLength => MaxLength.Value;
        string IComposite.Id => _id;

        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            wrapper.AsString(32, () => Model, v => Model = v);
            wrapper.AsInt32(() => Version, v => Version = v);
            // Raised after both fields are set, so subscribers see Model and Version together;
            // writing never raises it.
            if (wrapper is ReaderWrapper)
                RaiseUpdated();
        }

        private void RaiseUpdated()
        {
            Updated?.Invoke(this);
        }

        [InfoParameter]
        public string Model
        {
            get { return _model; }
            set { SetProperty(ref _model, value); }
        }

        [InfoParameter]
        public uint Version
        {
            get { return _version; }
            set { SetProperty(ref _version, value); }
        }


        public InformPacket(string id = "InformPacket")
        {
            _id = id;
        }

        /// <summary>
        /// Lazy builds a fresh default InformPacket and measures its Length() on first use, then
        /// reuses that result for every instance.
        /// </summary>
        private static readonly Lazy<long> MaxLength = new Lazy<long>(() => new InformPacket().Length());
    }
}
