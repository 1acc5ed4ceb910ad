/*
 * Holds eleven byte-sized oven diagnostic settings and passes them to or from a binary Wrapper.
 * Each value is a [ConfigParameter] property whose setter goes through SetProperty from the
 * NotifyPropertyChanged base. The explicit IBinarySerializable.Serialize hands every property to
 * one Wrapper in a fixed order. Each call supplies both a getter and a setter, so the Wrapper
 * decides whether a value is written out or read back. IComposite sees the instance only through
 * the id given to the constructor.
 */
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Oven9030
{
    class Diagnosis : global::Rennodex.VirtualChromatograph.Common.Helpers.NotifyPropertyChanged, IComposite, IBinarySerializable
    {
        #region Неоткрытые свойства

        /// <summary>
        /// Fixed at construction and exposed only through the explicit IComposite.Id, so code
        /// holding a plain Diagnosis reference must cast to IComposite to read it.
        /// </summary>
        private readonly string _id;
        string IComposite.Id
        {
            get { return _id; }
        }

        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            // The seven check bytes come first and the four test bytes follow. Each AsByte covers
            // one byte, eleven in all, so moving or removing a line shifts every value after it in
            // the stream.
            wrapper.AsByte(() => V_XXXIII_Dcheck, v => V_XXXIII_Dcheck = v);
            wrapper.AsByte(() => Vdd_V_Vcheck, v => Vdd_V_Vcheck = v);
            wrapper.AsByte(() => V_XV_Dcheck, v => V_XV_Dcheck = v);
            wrapper.AsByte(() => V_XXV_Dcheck, v => V_XXV_Dcheck = v);
            wrapper.AsByte(() => V_XII_Dcheck, v => V_XII_Dcheck = v);
            wrapper.AsByte(() => V_V_Dcheck, v => V_V_Dcheck = v);
            wrapper.AsByte(() => N_V_Dcheck, v => N_V_Dcheck = v);

            // The four test bytes fill positions 8 to 11 of this block, in the order heater,
            // cooler, leak, temperature sensor.
            wrapper.AsByte(() => HeaterTest, v => HeaterTest = v);
            wrapper.AsByte(() => CoolerTest, v => CoolerTest = v);
            wrapper.AsByte(() => LeakTest, v => LeakTest = v);
            wrapper.AsByte(() => TempSensor, v => TempSensor = v);
        }

        #endregion

        #region Закрытые поля

        /// <summary>
        /// Backing field for V_XXXIII_Dcheck. Like every property here it holds 0 to 255 and passes
        /// its own name as a string to SetProperty, so renaming a property means changing that
        /// string too.
        /// </summary>
        private byte _vXxxiiiDcheck;
        [ConfigParameter]
        public byte V_XXXIII_Dcheck
        {
            get { return _vXxxiiiDcheck; }
            set { SetProperty(ref _vXxxiiiDcheck, value, "V_XXXIII_Dcheck"); }
        }

        private byte _vddVVcheck;
        [ConfigParameter]
        public byte Vdd_V_Vcheck
        {
            get { return _vddVVcheck; }
            set { SetProperty(ref _vddVVcheck, value, "Vdd_V_Vcheck"); }
        }

        private byte _vXvDcheck;
        [ConfigParameter]
        public byte V_XV_Dcheck
        {
            get { return _vXvDcheck; }
            set { SetProperty(ref _vXvDcheck, value, "V_XV_Dcheck"); }
        }

        private byte _vXxvDcheck;
        [ConfigParameter]
        public byte V_XXV_Dcheck
        {
            get { return _vXxvDcheck; }
            set { SetProperty(ref _vXxvDcheck, value, "V_XXV_Dcheck"); }
        }

        private byte _vXiiDcheck;
        [ConfigParameter]
        public byte V_XII_Dcheck
        {
            get { return _vXiiDcheck; }
            set { SetProperty(ref _vXiiDcheck, value, "V_XII_Dcheck"); }
        }

        private byte _vVDcheck;
        [ConfigParameter]
        public byte V_V_Dcheck
        {
            get { return _vVDcheck; }
            set { SetProperty(ref _vVDcheck, value, "V_V_Dcheck"); }
        }

        private byte _nVDcheck;
        [ConfigParameter]
        public byte N_V_Dcheck
        {
            get { return _nVDcheck; }
            set { SetProperty(ref _nVDcheck, value, "N_V_Dcheck"); }
        }

        private byte _heaterTest;
        [ConfigParameter]
        public byte HeaterTest
        {
            get { return _heaterTest; }
            set { SetProperty(ref _heaterTest, value, "HeaterTest"); }
        }

        private byte _coolerTest;
        [ConfigParameter]
        public byte CoolerTest
        {
            get { return _coolerTest; }
            set { SetProperty(ref _coolerTest, value, "CoolerTest"); }
        }

        private byte _leakTest;
        [ConfigParameter]
        public byte LeakTest
        {
            get { return _leakTest; }
            set { SetProperty(ref _leakTest, value, "LeakTest"); }
        }

        private byte _tempSensor;
        [ConfigParameter]
        public byte TempSensor
        {
            get { return _tempSensor; }
            set { SetProperty(ref _tempSensor, value, "TempSensor"); }
        }
        #endregion

        /// <summary>
        /// When the caller gives no id, the id is "Diagnosis".
        /// </summary>
        public Diagnosis(string id = "Diagnosis")
        {
            _id = id;
        }
    }
}
