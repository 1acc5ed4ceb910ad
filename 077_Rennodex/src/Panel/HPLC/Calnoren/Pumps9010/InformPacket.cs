/*
 * Carries the pump's model name and version, handled in order with no Seek: a string field of
 * fixed width 32 followed by a 32-bit integer. Both properties are excluded from the parameter
 * presenter through IgnoreParameter, and Updated fires once after a ReaderWrapper pass.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.Panel.HPLC.Calnoren.Pumps9010
{
    public class InformPacket : NotifyPropertyChanged, IPacket
    {
        private readonly string _id;
        private string _model;


        uint IPacket.Code => 0x90100;

        long IPacket.MaxLength => MaxLength.Value;

        string IComposite.Id => _id;


        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            wrapper.AsString(32, () => Model, v => Model = v);
            wrapper.AsInt32(() => Version, v => Version = v);

            if (wrapper is ReaderWrapper)
                RaiseUpdated();
        }

        public event System.Action<IPacket> Updated;
        private void RaiseUpdated() => Updated?.Invoke(this);


        [ParamsModelPresenter.IgnoreParameter]
        public string Model
        {
            get => _model;
            set => SetProperty(ref _model, value);
        }

        [ParamsModelPresenter.IgnoreParameter]
        public uint Version
        {
            get => _version;
            set => SetProperty(ref _version, value);
        }


        /// <summary>
        /// Version starts at 100 in a new packet, and a write sends that value until a read or an
        /// assignment changes it.
        /// </summary>
        private uint _version = 100;

        public InformPacket(string id = "InformPacket") => _id = id;

        private static readonly System.Lazy<long> MaxLength = new(() => new InformPacket(nameof(InformPacket)).Length());
    }
}
