/*
 * Holds eight byte-sized diagnostic values as bindable properties and passes them to a Wrapper in
 * one fixed sequence. Every setter goes through SetProperty from NotifyPropertyChanged, so bound
 * views can be told when a value changes. Serialize hands the wrapper both a getter and a setter
 * for each property, so the same method can supply current values or take new ones. Within a
 * composite, the object is known by its IComposite id.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;
using System;

namespace Rennodex.Panel.HPLC.Calnoren.Pumps9010
{
    public class Diagnosis : NotifyPropertyChanged, IComposite, IBinarySerializable
    {
        #region Declarations
        /// <summary>
        /// Set once in the constructor and exposed only through the explicit IComposite.Id.
        /// </summary>
        private readonly string _id;

        /// <summary>
        /// Backing fields for the properties below, each an unsigned byte from 0 to 255; the shown
        /// code writes them only through the property setters, so every change passes through
        /// SetProperty.
        /// </summary>
        private byte _btPXxivVCheck;
        private byte _btPXiiVCheck;
        private byte _btNXiiVCheck;
        private byte _btPIiiIiiVCheck;
        private byte _btDVVCheck;
        private byte _btPIiVVCheck;
        private byte _btPIVVCheck;
        private byte _btVXiiVCheck;
        #endregion
        #region Methods
        /// <summary>
        /// One AsByte call per property, each pairing a getter with a setter lambda. Adding,
        /// removing or reordering a call changes which property each position in the wrapper's data
        /// maps to.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => BtP_XXIV_VCheck, v => BtP_XXIV_VCheck = v);
            wrapper.AsByte(() => BtP_XII_VCheck, v => BtP_XII_VCheck = v);
            wrapper.AsByte(() => BtN_XII_VCheck, v => BtN_XII_VCheck = v);
            wrapper.AsByte(() => BtP_III_III_VCheck, v => BtP_III_III_VCheck = v);
            wrapper.AsByte(() => BtD_V_VCheck, v => BtD_V_VCheck = v);
            wrapper.AsByte(() => BtP_II_V_VCheck, v => BtP_II_V_VCheck = v);
            wrapper.AsByte(() => BtP_I_V_VCheck, v => BtP_I_V_VCheck = v);
            wrapper.AsByte(() => BtV_XII_VCheck, v => BtV_XII_VCheck = v);
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Only stores the id, which is "Diagnosis" when omitted; all eight values start at 0 until
        /// assigned.
        /// </summary>
        public Diagnosis(String id = "Diagnosis")
        {
            this._id = id;
        }
        #endregion
        #region Properties
        /// <summary>
        /// An explicit interface member, so the id is reachable only through an IComposite
        /// reference.
        /// </summary>
        String IComposite.Id => _id;

        /// <summary>
        /// Контроль Биты онтроль напряжения +24 (counts)
        /// </summary>
        [AssignedParameter]
        public byte BtP_XXIV_VCheck
        {
            get => _btPXxivVCheck;
            // SetProperty takes the field by reference and stores the value; the other seven
            // setters follow the same pattern.
            set => base.SetProperty(ref _btPXxivVCheck, value);
        }

        /// <summary>
        /// Контроль Биты онтроль напряжения +12 (counts)
        /// </summary>
        [AssignedParameter]
        public byte BtP_XII_VCheck
        {
            get => _btPXiiVCheck;
            set => base.SetProperty(ref _btPXiiVCheck, value);
        }

        /// <summary>
        /// Контроль Биты онтроль напряжения –12 (counts)
        /// </summary>
        [AssignedParameter]
        public byte BtN_XII_VCheck
        {
            get => _btNXiiVCheck;
            set => base.SetProperty(ref _btNXiiVCheck, value);
        }

        /// <summary>
        /// Контроль Биты онтроль напряжения 3 (counts)
        /// </summary>
        [AssignedParameter]
        public byte BtP_III_III_VCheck
        {
            get => _btPIiiIiiVCheck;
            set => base.SetProperty(ref _btPIiiIiiVCheck, value);
        }

        /// <summary>
        /// Контроль Биты онтроль напряжения 5 (counts)
        /// </summary>
        [AssignedParameter]
        public byte BtD_V_VCheck
        {
            get => _btDVVCheck;
            set => base.SetProperty(ref _btDVVCheck, value);
        }

        /// <summary>
        /// Контроль Биты онтроль напряжения +2 5 (counts)
        /// </summary>
        [AssignedParameter]
        public byte BtP_II_V_VCheck
        {
            get => _btPIiVVCheck;
            set => base.SetProperty(ref _btPIiVVCheck, value);
        }

        /// <summary>
        /// Контроль Биты онтроль напряжения +1 5 (counts)
        /// </summary>
        [AssignedParameter]
        public byte BtP_I_V_VCheck
        {
            get => _btPIVVCheck;
            set => base.SetProperty(ref _btPIVVCheck, value);
        }

        /// <summary>
        /// Контроль Биты онтроль напряжения 12 (counts)
        /// </summary>
        [AssignedParameter]
        public byte BtV_XII_VCheck
        {
            get => _btVXiiVCheck;
            set => base.SetProperty(ref _btVXiiVCheck, value);
        }
        #endregion
    }
}
