/*
 * Holds the diagnostic result block with identifier 0x06: four measured bytes in the order
 * Serialize lists them. Device sends StartDiagnosticPacket from Diagnostic, and values decoded
 * into this packet appear as measured parameters through FlatParams.
 */
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.EluentGen
{
    internal class DiagnosticPacket : NotifyPropertyChanged, IPacket
    {
        private const byte Id = 0x06;

        private byte _plusVV;
        private byte _plusXiiV;
        private byte _plusXxivV;
        private byte _common;

        #region IBinarySerializable

        /// <summary>
        /// The first three fields follow the same order as StartDiagnosticPacket, with Common as a
        /// fourth byte.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Plus_V_v, b => Plus_V_v = b);
            wrapper.AsByte(() => Plus_XII_v, b => Plus_XII_v = b);
            wrapper.AsByte(() => Plus_XXIV_v, b => Plus_XXIV_v = b);
            wrapper.AsByte(() => Common, b => Common = b);
        }

        byte IPacket.Id
        {
            get { return Id; }
        }

        public string Plus_V_vPropertyName = "Plus_V_v";

        /// <summary>
        /// Marked as measured, whereas the same-named fields of StartDiagnosticPacket are config
        /// parameters.
        /// </summary>
        [MeasuredParameter]
        public byte Plus_V_v
        {
            get { return _plusVV; }
            set { SetProperty(ref _plusVV, value, Plus_V_vPropertyName); }
        }

        public string Plus_XII_vPropertyName = "Plus_XII_v";

        [MeasuredParameter]
        public byte Plus_XII_v
        {
            get { return _plusXiiV; }
            set { SetProperty(ref _plusXiiV, value, Plus_XII_vPropertyName); }
        }

        public string Plus_XXIV_vPropertyName = "Plus_XXIV_v";

        [MeasuredParameter]
        public byte Plus_XXIV_v
        {
            get { return _plusXxivV; }
            set { SetProperty(ref _plusXxivV, value, Plus_XXIV_vPropertyName); }
        }

        public string CommonPropertyName = "Common";

        /// <summary>
        /// Common is the only field with no counterpart in StartDiagnosticPacket.
        /// </summary>
        [MeasuredParameter]
        public byte Common
        {
            get { return _common; }
            set { SetProperty(ref _common, value, CommonPropertyName); }
        }
        #endregion
    };
}
