/*
 * Describes packet id 5 with four one-byte diagnostic values in the order U_Plus_V, U_Plus_XV,
 * U_MinusXV, Heater. This is the same order as the first four bytes of the id 6 diagnostics
 * packet. Instrument holds one instance, and its setters notify through SetProperty.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.ConductometricDetector
{
    public class StartDiagnosticsPacket : NotifyPropertyChanged, IPacket
    {
        private byte _id = 5;
        private byte _uPlusV;
        private byte _uPlusXv;
        private byte _uMinusXv;
        private byte _heater;

        /// <summary>
        /// Four bytes with no Common field; with a writer wrapper, the current values go out in
        /// this order.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => U_Plus_V, val => U_Plus_V = val);
            wrapper.AsByte(() => U_Plus_XV, val => U_Plus_XV = val);
            wrapper.AsByte(() => U_MinusXV, val => U_MinusXV = val);
            wrapper.AsByte(() => Heater, val => Heater = val);
        }

        [IgnoreParameter]
        public byte Id
        {
            get => _id;
            set => _id = value;
        }

        [MeasuredParameter]
        public byte U_Plus_V
        {
            get => _uPlusV;
            set => SetProperty(ref _uPlusV, value);
        }

        [MeasuredParameter]
        public byte U_Plus_XV
        {
            get => _uPlusXv;
            set => SetProperty(ref _uPlusXv, value);
        }

        [MeasuredParameter]
        public byte U_MinusXV
        {
            get => _uMinusXv;
            set => SetProperty(ref _uMinusXv, value);
        }

        [MeasuredParameter]
        public byte Heater
        {
            get => _heater;
            set => SetProperty(ref _heater, value);
        }
    }
}
