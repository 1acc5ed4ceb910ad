/*
 * Holds a diagnostics reply for one cell as nine byte-sized values: NumCell, U_Plus_V, U_Plus_XII,
 * U_Minus_XII, HeaterPower, Heater1, Heater2, Common and ErrorCode. Serialize moves them through
 * the wrapper in that order and raises Updated once a read through a ReaderWrapper has set them
 * all. Its first seven fields match StartDiagnosticsPacket in both content and order, and it adds
 * Common and ErrorCode at the end. Unlike ConfigPacket, ModePacket and StatePacket, it does not
 * implement ISubIdPacket, even though it carries NumCell.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using System;

namespace Rennodex.VirtualChromatograph.Rennodex.TwinConductometricDetector
{
    /// <summary>
    /// Запрос структурированный ответ (данные с диагностики)
    /// </summary>
    class DiagnosticsPacket : NotifyPropertyChanged, IUpdatablePacket
    {
        #region Private fields

        /// <summary>
        /// Id defaults to 6, lies outside the serialized body and is publicly settable.
        /// </summary>
        private byte _id = 6;
        private byte _uPlusV;
        private byte _uPlusXii;
        private byte _uMinusXii;
        private byte _heater1;
        private byte _heater2;
        private byte _common;
        private byte _heaterPower;
        private ErrorCode _errorCode;
        private byte _numCell;
        #endregion

        #region IPacket implementation

        public void Serialize(Wrapper wrapper)
        {
            // NumCell leads the body here, as it does in every packet shown.
            wrapper.AsByte(() => NumCell, b => NumCell = b);
            wrapper.AsByte(() => U_Plus_V, val => U_Plus_V = val);
            wrapper.AsByte(() => U_Plus_XII, val => U_Plus_XII = val);
            wrapper.AsByte(() => U_Minus_XII, val => U_Minus_XII = val);
            // HeaterPower goes on the wire before Heater1 and Heater2, even though its field and
            // property are declared after them; the wire order comes only from this method.
            wrapper.AsByte(() => HeaterPower, b => HeaterPower = b);
            wrapper.AsByte(() => Heater1, val => Heater1 = val);
            wrapper.AsByte(() => Heater2, val => Heater2 = val);
            wrapper.AsByte(() => Common, val => Common = val);
            // ErrorCode travels as a single byte, cast to byte when written and cast back when
            // read. The cast back does no range check, so a byte with no matching member still
            // becomes an ErrorCode that holds that number.
            wrapper.AsByte(() => (byte)ErrorCode, b => ErrorCode = (ErrorCode)b);
            //если это чтение считанного пакета, то сигнализируем об обновлении
            if (wrapper is ReaderWrapper)
            {
                // This is reached only after all nine fields have been read, so handlers see the
                // whole reply at once.
                RaiseUpdated();
            }
        }

        #endregion

        #region Public properties

        [IgnoreParameter]
        public byte Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public byte U_Plus_V
        {
            get { return _uPlusV; }
            set { SetProperty(ref _uPlusV, value); }
        }

        public byte U_Plus_XII
        {
            get { return _uPlusXii; }
            set { SetProperty(ref _uPlusXii, value); }
        }

        public byte U_Minus_XII
        {
            get { return _uMinusXii; }
            set { SetProperty(ref _uMinusXii, value); }
        }

        public byte HeaterPower
        {
            get { return _heaterPower; }
            set { SetProperty(ref _heaterPower, value); }
        }

        public byte Heater1
        {
            get { return _heater1; }
            set { SetProperty(ref _heater1, value); }
        }

        public byte Heater2
        {
            get { return _heater2; }
            set { SetProperty(ref _heater2, value); }
        }

        public byte Common
        {
            get { return _common; }
            set { SetProperty(ref _common, value); }
        }

        public ErrorCode ErrorCode
        {
            get { return _errorCode; }
            set { SetProperty(ref _errorCode, value); }
        }

        [IgnoreParameter]
        public byte NumCell
        {
            get { return _numCell; }
            set { SetProperty(ref _numCell, value); }
        }
        #endregion

        #region IUpdatablePacket implementation

        public event Action<IUpdatablePacket> Updated;

        protected virtual void RaiseUpdated()
        {
            var handler = Updated;
            if (handler != null)
            {
                handler(this);
            }
        }

        #endregion
    }
}
