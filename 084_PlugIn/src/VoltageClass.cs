using System.Collections.ObjectModel;

namespace PlugIn
{
    /// <summary>
    /// A voltage class with its limit rows, ordered by Guarantee.
    /// </summary>
    public class VoltageClass
    {
        public string Name { get; set; }
        public ObservableCollection<SetupTable> SetupTables { get; set; }
    }

    /// <summary>
    /// Check-box entry of the voltage class filter; key 0 is "all".
    /// </summary>
    public class VoltageClassFilter : Helpers.BasePropertyChanged
    {
        private bool _isChecked;

        public int Key { get; set; }
        public string Name { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; OnPropertyChanged("IsChecked"); }
        }
    }

    /// <summary>
    /// Check-box entry of the equipment kind filter (all, transformers, bushings).
    /// </summary>
    public class EquipmentFilter : Helpers.BasePropertyChanged
    {
        private bool _isChecked;

        public string Name { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; OnPropertyChanged("IsChecked"); }
        }
    }
}
