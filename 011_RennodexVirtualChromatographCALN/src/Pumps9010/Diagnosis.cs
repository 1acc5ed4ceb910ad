/*
 * Holds eight byte-sized diagnostic check settings as configuration parameters and moves them
 * through a binary Wrapper. Each value lives in a private field and is reached only through its
 * property, whose setter goes through the base class's SetProperty with the property's own name.
 * Serialize hands the wrapper a getter and setter for every property in one fixed sequence, so one
 * method serves whatever direction the wrapper runs.
 */
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Pumps9010
{
    internal class Diagnosis : NotifyPropertyChanged, IComposite, IBinarySerializable
    {
        /// <summary>
        /// Set once in the constructor and exposed only through the explicit IComposite.Id, so
        /// callers must hold the object as IComposite to read it.
        /// </summary>
        private readonly string _id;

        private byte _btPXxivVCheck;
        private byte _btPXiiVCheck;
        private byte _btNXiiVCheck;
        private byte _btPIiiIiiVCheck;
        private byte _btDVVCheck;
        private byte _btPIiVVCheck;
        private byte _btPIVVCheck;
        private byte _btVXiiVCheck;

        string IComposite.Id
        {
            get { return _id; }
        }

        /// <summary>
        /// With no argument the id is "Diagnosis".
        /// </summary>
        public Diagnosis(string id = "Diagnosis")
        {
            _id = id;
        }

        public void Serialize(Wrapper wrapper)
        {
            // The order of these eight calls is the order the wrapper handles the bytes, so
            // reordering or inserting a call shifts which byte maps to which property.
            wrapper.AsByte(() => BtP_XXIV_VCheck,  v => BtP_XXIV_VCheck = v);
            wrapper.AsByte(() => BtP_XII_VCheck,  v => BtP_XII_VCheck = v);
            wrapper.AsByte(() => BtN_XII_VCheck,  v => BtN_XII_VCheck = v);
            wrapper.AsByte(() => BtP_III_III_VCheck,  v => BtP_III_III_VCheck = v);
            wrapper.AsByte(() => BtD_V_VCheck,  v => BtD_V_VCheck = v);
            wrapper.AsByte(() => BtP_II_V_VCheck,  v => BtP_II_V_VCheck = v);
            wrapper.AsByte(() => BtP_I_V_VCheck,  v => BtP_I_V_VCheck = v);
            wrapper.AsByte(() => BtV_XII_VCheck, v => BtV_XII_VCheck = v);

        }

        [ConfigParameter]
        public byte BtP_XXIV_VCheck
        {
            get { return _btPXxivVCheck; }
            // The name is a string literal, so renaming a property without updating its string
            // makes SetProperty report the old name.
            set { SetProperty(ref _btPXxivVCheck, value, "BtP_XXIV_VCheck"); }
        }

        [ConfigParameter]
        public byte BtP_XII_VCheck
        {
            get { return _btPXiiVCheck; }
            set { SetProperty(ref _btPXiiVCheck, value, "BtP_XII_VCheck"); }
        }

        [ConfigParameter]
        public byte BtN_XII_VCheck
        {
            get { return _btNXiiVCheck; }
            set { SetProperty(ref _btNXiiVCheck, value, "BtN_XII_VCheck"); }
        }

        [ConfigParameter]
        public byte BtP_III_III_VCheck
        {
            get { return _btPIiiIiiVCheck; }
            set { SetProperty(ref _btPIiiIiiVCheck, value, "BtP_III_III_VCheck"); }
        }

        [ConfigParameter]
        public byte BtD_V_VCheck
        {
            get { return _btDVVCheck; }
            set { SetProperty(ref _btDVVCheck, value, "BtD_V_VCheck"); }
        }

        [ConfigParameter]
        public byte BtP_II_V_VCheck
        {
            get { return _btPIiVVCheck; }
            set { SetProperty(ref _btPIiVVCheck, value, "BtP_II_V_VCheck"); }
        }

        [ConfigParameter]
        public byte BtP_I_V_VCheck
        {
            get { return _btPIVVCheck; }
            set { SetProperty(ref _btPIVVCheck, value, "BtP_I_V_VCheck"); }
        }

        [ConfigParameter]
        public byte BtV_XII_VCheck
        {
            get { return _btVXiiVCheck; }
            set { SetProperty(ref _btVXiiVCheck, value, "BtV_XII_VCheck"); }
        }
    }
}
