/*
 * Receives five one-byte diagnostic readings under packet id 6. Instrument registers it for
 * receipt, so a matching frame is read through Serialize, which fills the properties in the order
 * shown; each setter notifies through SetProperty. Its first four fields, and their order, match
 * the id 5 start-diagnostics packet, with Common added as a fifth byte.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.ConductometricDetector
{
    public class DiagnosticsPacket : NotifyPropertyChanged, IPacket
    {
        /// <summary>
        /// Id 6; no other detector packet uses this value.
        /// </summary>
        private byte _id = 6;
        private byte _uPlusV;
        private byte _uPlusXv;
        private byte _uMinusXv;
        private byte _heater;
        private byte _common;

        /// <summary>
        /// Body layout: U_Plus_V, U_Plus_XV, U_MinusXV, Heater, Common, one byte each, 5 bytes in
        /// total.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => U_Plus_V, val => U_Plus_V = val);
            wrapper.AsByte(() => U_Plus_XV, val => U_Plus_XV = val);
            wrapper.AsByte(() => U_MinusXV, val => U_MinusXV = val);
            wrapper.AsByte(() => Heater, val => Heater = val);
            wrapper.AsByte(() => Common, val => Common = val);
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

        [MeasuredParameter]
        public byte Common
        {
            get => _common;
            set => SetProperty(ref _common, value);
        }
    }
}
