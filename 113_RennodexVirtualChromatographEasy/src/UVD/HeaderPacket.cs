/*
 * Five-byte frame header: a fixed leading byte, the length, source, target and packet id.
 */
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
    internal class HeaderPacket : HeaderPacket<byte>
    {
        public static string SourcePropertyName = "Source";
        private byte _source;

        public static string TargetPropertyName = "Target";
        private byte _target;

        public override void Serialize(Wrapper wrapper)
        {
            // On read, the leading byte and the length are discarded. On write, fixed values 0x40
            // and 1 are sent as source and target, while on read those bytes fill Source and
            // Target.
            wrapper.AsByte(() => 0x55, i => { });
            wrapper.AsByte(() => Length, b => { });
            wrapper.AsByte(() => (byte)0x40, b => Source = b);
            wrapper.AsByte(() => (byte)1, b => Target = b);
            wrapper.AsByte(() => Id, b => Id = b);
        }

        #region Properties

        public byte Source
        {
            get { return _source; }

            set { SetProperty(ref _source, value, SourcePropertyName); }
        }

        public byte Target
        {
            get { return _target; }

            set { SetProperty(ref _target, value, TargetPropertyName); }
        }

        #endregion
    }
}
