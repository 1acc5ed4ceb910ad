/*
 * Mirrors the four byte values of DiagnosticConfigPacket under packet Id 0x09, with the same field
 * order on the wire but without ConfigParameter marks on its properties. Serialize walks a Wrapper
 * through all four values in order. Each setter reports changes through SetProperty.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.Pump
{
    internal class DiagnosticResultPacket : NotifyPropertyChanged, IPacket
    {
        #region Constants

        private const byte Id = 0x09;

        #endregion

        #region Private Fields

        private byte _pVV;
        private byte _pXiiV;
        private byte _pXxivVmot;
        private byte _pressureSensor;

        #endregion

        #region IBinarySerializable Implementation

        /// <summary>
        /// Order must stay P_V_V, P_XII_V, P_XXIV_Vmot, PressureSensor to match the 0x08 config
        /// packet. Each value takes one byte.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => P_V_V, b => P_V_V = b);
            wrapper.AsByte(() => P_XII_V, b => P_XII_V = b);
            wrapper.AsByte(() => P_XXIV_Vmot, b => P_XXIV_Vmot = b);
            wrapper.AsByte(() => PressureSensor, b => PressureSensor = b);
        }

        #endregion

        #region Public Properties

        public byte P_V_V
        {
            get { return _pVV; }
            set { SetProperty(ref _pVV, value); }
        }

        public byte P_XII_V
        {
            get { return _pXiiV; }
            set { SetProperty(ref _pXiiV, value); }
        }

        public byte P_XXIV_Vmot
        {
            get { return _pXxivVmot; }
            set { SetProperty(ref _pXxivVmot, value); }
        }

        public byte PressureSensor
        {
            get { return _pressureSensor; }
            set { SetProperty(ref _pressureSensor, value); }
        }

        #endregion

        #region IPacket Implementation

        [IgnoreParameter]
        byte IPacket.Id
        {
            get { return Id; }
        }

        #endregion
    }
}
