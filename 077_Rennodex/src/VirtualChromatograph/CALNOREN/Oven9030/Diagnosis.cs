/*
 * Holds eleven one-byte diagnostic and self-test values for the Oven9030 and moves them to and
 * from a binary stream. Each value is a bindable property whose setter goes through SetProperty
 * from NotifyPropertyChanged. Serialize hands the wrapper a getter and a setter for every property
 * in one fixed order, so the same code describes the byte layout whether the wrapper reads or
 * writes. The object is known to its container only by the id given to the constructor.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Oven9030
{
    /// <summary>
    /// Implements IComposite and IBinarySerializable explicitly, so Id and Serialize are reachable
    /// only through those interfaces, not through a Diagnosis reference.
    /// </summary>
    public class Diagnosis : NotifyPropertyChanged, IComposite, IBinarySerializable
    {
        /// <summary>
        /// Set once by the constructor and exposed only as IComposite.Id; it is "Diagnosis" when no
        /// id is passed.
        /// </summary>
        private readonly string _id;
        private byte _vXxxiiiDcheck;
        private byte _vddVVcheck;
        private byte _vXvDcheck;
        private byte _vXxvDcheck;
        private byte _vXiiDcheck;
        private byte _vVDcheck;
        private byte _nVDcheck;
        private byte _heaterTest;
        private byte _coolerTest;
        private byte _leakTest;
        private byte _tempSensor;

        string IComposite.Id => _id;
        /// <summary>
        /// The call order is the wire order: eleven bytes, one per property, from V_XXXIII_Dcheck
        /// to TempSensor. Moving or removing a call shifts every later byte, so both directions
        /// must keep this sequence.
        /// </summary>
        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            // Incoming bytes go through the public setter rather than the field, so SetProperty
            // handles every value read.
            wrapper.AsByte(() => V_XXXIII_Dcheck, v => V_XXXIII_Dcheck = v);
            wrapper.AsByte(() => Vdd_V_Vcheck, v => Vdd_V_Vcheck = v);
            wrapper.AsByte(() => V_XV_Dcheck, v => V_XV_Dcheck = v);
            wrapper.AsByte(() => V_XXV_Dcheck, v => V_XXV_Dcheck = v);
            wrapper.AsByte(() => V_XII_Dcheck, v => V_XII_Dcheck = v);
            wrapper.AsByte(() => V_V_Dcheck, v => V_V_Dcheck = v);
            wrapper.AsByte(() => N_V_Dcheck, v => N_V_Dcheck = v);
            wrapper.AsByte(() => HeaterTest, v => HeaterTest = v);
            wrapper.AsByte(() => CoolerTest, v => CoolerTest = v);
            wrapper.AsByte(() => LeakTest, v => LeakTest = v);
            wrapper.AsByte(() => TempSensor, v => TempSensor = v);
        }

        /// <summary>
        /// Each of these properties is a plain byte with no range check, so any value from 0 to 255
        /// is stored as given.
        /// </summary>
        [AssignedParameter]
        public byte V_XXXIII_Dcheck
        {
            get { return _vXxxiiiDcheck; }
            set { SetProperty(ref _vXxxiiiDcheck, value); }
        }

        [AssignedParameter]
        public byte Vdd_V_Vcheck
        {
            get { return _vddVVcheck; }
            set { SetProperty(ref _vddVVcheck, value); }
        }

        [AssignedParameter]
        public byte V_XV_Dcheck
        {
            get { return _vXvDcheck; }
            set { SetProperty(ref _vXvDcheck, value); }
        }

        [AssignedParameter]
        public byte V_XXV_Dcheck
        {
            get { return _vXxvDcheck; }
            set { SetProperty(ref _vXxvDcheck, value); }
        }

        [AssignedParameter]
        public byte V_XII_Dcheck
        {
            get { return _vXiiDcheck; }
            set { SetProperty(ref _vXiiDcheck, value); }
        }

        [AssignedParameter]
        public byte V_V_Dcheck
        {
            get { return _vVDcheck; }
            set { SetProperty(ref _vVDcheck, value); }
        }

        [AssignedParameter]
        public byte N_V_Dcheck
        {
            get { return _nVDcheck; }
            set { SetProperty(ref _nVDcheck, value); }
        }

        [AssignedParameter]
        public byte HeaterTest
        {
            get { return _heaterTest; }
            set { SetProperty(ref _heaterTest, value); }
        }

        [AssignedParameter]
        public byte CoolerTest
        {
            get { return _coolerTest; }
            set { SetProperty(ref _coolerTest, value); }
        }

        [AssignedParameter]
        public byte LeakTest
        {
            get { return _leakTest; }
            set { SetProperty(ref _leakTest, value); }
        }

        [AssignedParameter]
        public byte TempSensor
        {
            get { return _tempSensor; }
            set { SetProperty(ref _tempSensor, value); }
        }

        public Diagnosis(string id = "Diagnosis")
        {
            _id = id;
        }
    }
}
