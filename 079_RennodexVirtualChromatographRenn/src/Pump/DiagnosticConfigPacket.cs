/*
 * Holds four one-byte diagnostic configuration values for the pump and moves them through a
 * Wrapper under packet Id 0x08. The same getter and setter lambdas serve both directions, so one
 * Serialize method both writes the packet and fills it from received bytes. Each property setter
 * goes through SetProperty, so bound views hear about changes. The four values carry
 * ConfigParameter, and the Id carries IgnoreParameter.
 */
#region

using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

#endregion

namespace Rennodex.VirtualChromatograph.Rennodex.Pump
{
    internal class DiagnosticConfigPacket : NotifyPropertyChanged, IPacket
    {
        #region Constants

        private const byte Id = 0x08;

        #endregion

        #region Private Fields

        private byte _pVV;
        private byte _pXiiV;
        private byte _pXxivVmot;
        private byte _pressureSensor;

        #endregion

        #region IBinarySerializable Implementation

        /// <summary>
        /// Field order here is the wire layout: P_V_V, P_XII_V, P_XXIV_Vmot, then PressureSensor,
        /// one byte each. Reordering these calls changes the packet format for reading and writing
        /// alike.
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

        [ConfigParameter]
        public byte P_V_V
        {
            get { return _pVV; }
            set { SetProperty(ref _pVV, value); }
        }

        [ConfigParameter]
        public byte P_XII_V
        {
            get { return _pXiiV; }
            set { SetProperty(ref _pXiiV, value); }
        }

        [ConfigParameter]
        public byte P_XXIV_Vmot
        {
            get { return _pXxivVmot; }
            set { SetProperty(ref _pXxivVmot, value); }
        }

        [ConfigParameter]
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
