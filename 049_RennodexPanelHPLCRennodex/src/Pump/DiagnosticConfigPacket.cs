/*
 * Holds four one-byte diagnostic settings sent as packet 0x08, one byte per property in
 * declaration order. The layout matches DiagnosticResultPacket (0x09), but these properties carry
 * AssignedParameter and the result packet's do not.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.Pump
{
    public class DiagnosticConfigPacket : NotifyPropertyChanged, IPacket, IBinarySerializable
    {
        /// <summary>
        /// Identifier exposed only through the explicit IPacket.Id below.
        /// </summary>
        private const byte Id = 0x08;

        private byte _pVV;

        private byte _pXiiV;

        private byte _pXxivVmot;

        private byte _pressureSensor;

        /// <summary>
        /// Four raw bytes in fixed order. Reading and writing both go through these same calls, so
        /// this order is the packet layout in both directions.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte<byte>(() => P_V_V, b => P_V_V = b);
            wrapper.AsByte<byte>(() => P_XII_V, b => P_XII_V = b);
            wrapper.AsByte<byte>(() => P_XXIV_Vmot, b => P_XXIV_Vmot = b);
            wrapper.AsByte<byte>(() => PressureSensor, b => PressureSensor = b);
        }

        /// <summary>
        /// Each value is a raw byte with no scaling in either direction.
        /// </summary>
        [AssignedParameter]
        public byte P_V_V
        {
            get { return _pVV; }
            set
            {
                this.SetProperty(ref _pVV, value);
            }
        }

        [AssignedParameter]
        public byte P_XII_V
        {
            get { return _pXiiV; }
            set
            {
                this.SetProperty(ref _pXiiV, value);
            }
        }

        [AssignedParameter]
        public byte P_XXIV_Vmot
        {
            get { return _pXxivVmot; }
            set
            {
                this.SetProperty(ref _pXxivVmot, value);
            }
        }

        [AssignedParameter]
        public byte PressureSensor
        {
            get { return _pressureSensor; }
            set
            {
                this.SetProperty(ref _pressureSensor, value);
            }
        }

        [IgnoreParameter]
        byte IPacket.Id => Id;
    }
}
