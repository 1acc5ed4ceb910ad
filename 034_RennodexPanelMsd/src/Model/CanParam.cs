/*
 * Abstract base for CAN parameters holding an id, name, description, transfer mode and a 32-bit
 * Data word, each raising change notifications through SetProperty. Writing Data then calls the
 * subclass's DataChanged, which is how the flag and number parameters refresh their derived
 * values.
 */
using Rennodex.Panel.Common.Helpers;
using NotifyPropertyChanged = Rennodex.Panel.Common.Helpers.NotifyPropertyChanged;

namespace Rennodex.Panel.MSD.Model
{
    public abstract class CanParam : NotifyPropertyChanged
    {
        public static string IdPropertyName = "Id";

        private uint _id;
        public uint Id
        {
            get => _id;
            set => SetProperty(ref _id, value, IdPropertyName);
        }

        public static string NamePropertyName = "Name";

        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value, NamePropertyName);
        }

        public static string DescriptionPropertyName = "Description";

        private string _description;
        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value, DescriptionPropertyName);
        }

        public static string TransferModePropertyName = "TransferMode";

        private TransferMode _transferMode;
        public TransferMode TransferMode
        {
            get => _transferMode;
            set => SetProperty(ref _transferMode, value, TransferModePropertyName);
        }

        public static string DataPropertyName = "Data";

        private uint _data;
        public uint Data
        {
            get => _data;
            set
            {
                SetProperty(ref _data, value, DataPropertyName);
                // Runs after SetProperty on every assignment, whether or not the value differs, so
                // derived values are re-announced each time.
                DataChanged(value);
            }
        }

        /// <summary>
        /// Subclasses react here to a new Data value; the field has already been stored when it
        /// runs.
        /// </summary>
        protected abstract void DataChanged(uint data);
    }
}
