/*
 * Packet with default id 5 that carries the first seven bytes of the DiagnosticsPacket layout:
 * cell number, the three U_ bytes, heater power, then the two heater bytes, without Common and
 * ErrorCode. Here the values are marked as assigned parameters rather than measured ones. Updated
 * fires only after a ReaderWrapper pass has filled all seven.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Helpers;
using System;

namespace Rennodex.Panel.HPLC.Rennodex.TwinConductometricDetector
{
    public class StartDiagnosticsPacket : NotifyPropertyChanged, IUpdatablePacket
    {
        private byte _id = 5;

        private byte _uPlusV;
        private byte _uPlusXii;
        private byte _uMinusXii;
        private byte _heater1;
        private byte _heater2;
        private byte _heaterPower;
        private byte _numCell;

        #region IPacket Members

        public void Serialize(Wrapper wrapper)
        {
            // Same order as the first seven fields of DiagnosticsPacket. HeaterPower again comes
            // before Heater1 and Heater2, so the byte at offset 4 is heater power.
            wrapper.AsByte(() => NumCell, b => NumCell = b);
            wrapper.AsByte(() => U_Plus_V, val => U_Plus_V = val);
            wrapper.AsByte(() => U_Plus_XII, val => U_Plus_XII = val);
            wrapper.AsByte(() => U_Minus_XII, val => U_Minus_XII = val);
            wrapper.AsByte(() => HeaterPower, b => HeaterPower = b);
            wrapper.AsByte(() => Heater1, val => Heater1 = val);
            wrapper.AsByte(() => Heater2, val => Heater2 = val);

            if (wrapper is ReaderWrapper)
            {
                RaiseUpdated();
            }
        }

        #endregion

        /// <summary>
        /// An ordinary settable property starting at 5, so code can give an instance another id.
        /// </summary>
        [IgnoreParameter]
        public byte Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [AssignedParameter(Alias = "U_Plus_V")]
        public byte U_Plus_V
        {
            get { return _uPlusV; }
            set { SetProperty(ref _uPlusV, value); }
        }

        [AssignedParameter(Alias = "U_Plus_XII")]
        public byte U_Plus_XII
        {
            get { return _uPlusXii; }
            set { SetProperty(ref _uPlusXii, value); }
        }

        [AssignedParameter(Alias = "U_Minus_XII")]
        public byte U_Minus_XII
        {
            get { return _uMinusXii; }
            set { SetProperty(ref _uMinusXii, value); }
        }

        [AssignedParameter(Alias = "HeaterPower")]
        public byte HeaterPower
        {
            get { return _heaterPower; }
            set { SetProperty(ref _heaterPower, value); }
        }

        [AssignedParameter(Alias = "Heater1")]
        public byte Heater1
        {
            get { return _heater1; }
            set { SetProperty(ref _heater1, value); }
        }

        [AssignedParameter(Alias = "Heater2")]
        public byte Heater2
        {
            get { return _heater2; }
            set { SetProperty(ref _heater2, value); }
        }

        /// <summary>
        /// Unlike NumCell in the other detector packets, this one is an assigned parameter rather
        /// than an ignored one.
        /// </summary>
        [AssignedParameter]
        public byte NumCell
        {
            get { return _numCell; }
            set { SetProperty(ref _numCell, value); }
        }

        public event Action<IUpdatablePacket> Updated;

        protected virtual void RaiseUpdated()
        {
            var handler = Updated;
            if (handler != null)
            {
                handler(this);
            }
        }
    }
}
