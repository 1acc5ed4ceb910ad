/*
 * Request block with identifier 0x05 that Device.Diagnostic sends: three configurable bytes
 * written in the order Serialize lists them.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.EluentGen
{
    internal class StartDiagnosticPacket : NotifyPropertyChanged, IPacket
    {
        private const byte Id = 0x05;

        private byte _plusVV;
        private byte _plusXiiV;
        private byte _plusXxivV;

        #region IBinarySerializable

        public void Serialize(Wrapper wrapper)
        {
            // Same three fields, in the same order, as the start of DiagnosticPacket, which adds a
            // fourth.
            wrapper.AsByte(() => Plus_V_v, b => Plus_V_v = b);
            wrapper.AsByte(() => Plus_XII_v, b => Plus_XII_v = b);
            wrapper.AsByte(() => Plus_XXIV_v, b => Plus_XXIV_v = b);
        }

        byte IPacket.Id
        {
            get { return Id; }
        }

        public string Plus_V_vPropertyName = "Plus_V_v";

        [ConfigParameter]
        public byte Plus_V_v
        {
            get { return _plusVV; }
            set { SetProperty(ref _plusVV, value, Plus_V_vPropertyName); }
        }

        public string Plus_XII_vPropertyName = "Plus_XII_v";

        [ConfigParameter]
        public byte Plus_XII_v
        {
            get { return _plusXiiV; }
            set { SetProperty(ref _plusXiiV, value, Plus_XII_vPropertyName); }
        }

        public string Plus_XXIV_vPropertyName = "Plus_XXIV_v";

        [ConfigParameter]
        public byte Plus_XXIV_v
        {
            get { return _plusXxivV; }
            set { SetProperty(ref _plusXxivV, value, Plus_XXIV_vPropertyName); }
        }
        #endregion
    }
}
