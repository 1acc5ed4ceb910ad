/*
 * Receives the four one-byte diagnostic values as packet 0x09, laid out exactly like
 * DiagnosticConfigPacket: P_V_V, P_XII_V, P_XXIV_Vmot and PressureSensor, one byte each.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.Pump
{
    public class DiagnosticResultPacket : NotifyPropertyChanged, IPacket, IBinarySerializable
    {
        /// <summary>
        /// Identifier exposed only through the explicit IPacket.Id below.
        /// </summary>
        private const byte Id = 0x09;

        private byte _pVV;

        private byte _pXiiV;

        private byte _pXxivVmot;

        private byte _pressureSensor;

        /// <summary>
        /// The same calls fill the properties when reading and emit them when writing, so this
        /// order defines the four-byte layout.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte<byte>(() => P_V_V, b => P_V_V = b);
            wrapper.AsByte<byte>(() => P_XII_V, b => P_XII_V = b);
            wrapper.AsByte<byte>(() => P_XXIV_Vmot, b => P_XXIV_Vmot = b);
            wrapper.AsByte<byte>(() => PressureSensor, b => PressureSensor = b);
        }

        /// <summary>
        /// Unlike the config packet, these properties carry no parameter attribute; only the Id
        /// below is marked, with IgnoreParameter.
        /// </summary>
        public byte P_V_V
        {
            get { return _pVV; }
            set
            {
                this.SetProperty(ref _pVV, value);
            }
        }

        public byte P_XII_V
        {
            get { return _pXiiV; }
            set
            {
                this.SetProperty(ref _pXiiV, value);
            }
        }

        public byte P_XXIV_Vmot
        {
            get { return _pXxivVmot; }
            set
            {
                this.SetProperty(ref _pXxivVmot, value);
            }
        }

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
