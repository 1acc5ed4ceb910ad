/*
 * Diagnostic readout packet for the twin conductometric detector, with id 6 by default. Serialize
 * covers nine single-byte fields in a fixed order: cell number, the three U_ bytes, heater power,
 * the two heater bytes, Common and ErrorCode. The values are marked as measured parameters.
 * Updated is raised only after a ReaderWrapper pass, when every field of the packet has been
 * filled.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Helpers;
using System;

namespace Rennodex.Panel.HPLC.Rennodex.TwinConductometricDetector
{
    public class DiagnosticsPacket : NotifyPropertyChanged, IUpdatablePacket
    {
        private byte _id = 6;

        #region Fields

        private byte _uPlusV;
        private byte _uPlusXii;
        private byte _uMinusXii;
        private byte _heater1;
        private byte _heater2;
        private byte _common;
        private byte _heaterPower;
        private byte _errorCode;
        private byte _numCell;

        #endregion

        #region IPacket Members

        public void Serialize(Wrapper wrapper)
        {
            // Wire order differs from the field declarations: HeaterPower is read before Heater1
            // and Heater2, so moving any line shifts every later byte.
            wrapper.AsByte(() => NumCell, b => NumCell= b);
            wrapper.AsByte(() => U_Plus_V, val => U_Plus_V = val);
            wrapper.AsByte(() => U_Plus_XII, val => U_Plus_XII = val);
            wrapper.AsByte(() => U_Minus_XII, val => U_Minus_XII = val);
            wrapper.AsByte(() => HeaterPower, b => HeaterPower = b);
            wrapper.AsByte(() => Heater1, val => Heater1 = val);
            wrapper.AsByte(() => Heater2, val => Heater2 = val);
            wrapper.AsByte(() => Common, val => Common = val);
            wrapper.AsByte(() => ErrorCode, b => ErrorCode = b);

            // Writing does not raise Updated; only reading does, once, after ErrorCode, the last
            // byte.
            if (wrapper is ReaderWrapper)
            {
                RaiseUpdated();
            }
        }

        #endregion

        [IgnoreParameter]
        public byte Id
        {
            get { return _id; }
            set { _id = value; }
        }

        #region Properties

        [MeasuredParameter(Alias = "U_Plus_V")]
        public byte U_Plus_V
        {
            get { return _uPlusV; }
            set { SetProperty(ref _uPlusV, value); }
        }

        [MeasuredParameter(Alias = "U_Plus_XII")]
        public byte U_Plus_XII
        {
            get { return _uPlusXii; }
            set { SetProperty(ref _uPlusXii, value); }
        }

        [MeasuredParameter(Alias = "U_Minus_XII")]
        public byte U_Minus_XII
        {
            get { return _uMinusXii; }
            set { SetProperty(ref _uMinusXii, value); }
        }

        [MeasuredParameter(Alias = "HeaterPower")]
        public byte HeaterPower
        {
            get { return _heaterPower; }
            set { SetProperty(ref _heaterPower, value); }
        }

        [MeasuredParameter(Alias = "Heater1")]
        public byte Heater1
        {
            get { return _heater1; }
            set { SetProperty(ref _heater1, value); }
        }

        [MeasuredParameter(Alias = "Heater2")]
        public byte Heater2
        {
            get { return _heater2; }
            set { SetProperty(ref _heater2, value); }
        }

        /// <summary>
        /// Common and ErrorCode carry no Alias, unlike the other measured values.
        /// </summary>
        [MeasuredParameter]
        public byte Common
        {
            get { return _common; }
            set { SetProperty(ref _common, value); }
        }

        [MeasuredParameter]
        public byte ErrorCode
        {
            get { return _errorCode; }
            set { SetProperty(ref _errorCode, value); }
        }

        /// <summary>
        /// Serialized first but marked IgnoreParameter, so unlike the values after it, it is not a
        /// measured parameter.
        /// </summary>
        [IgnoreParameter]
        public byte NumCell
        {
            get { return _numCell; }
            set { SetProperty(ref _numCell, value); }
        }

        #endregion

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
