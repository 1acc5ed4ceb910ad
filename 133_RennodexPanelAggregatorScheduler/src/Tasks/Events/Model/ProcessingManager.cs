/*
 * Holds the ordered list of processing sections that is written to and read from XML, together
 * with an edit flag that is kept only in memory.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Events.Model
{
    public class ProcessingManager : NotifyPropertyChanged
    {
        public const string SectionsPropertyName = "Sections";
        private ObservableCollection<ProcessingSection> _sections = new ObservableCollection<ProcessingSection>();

        [XmlArray]
        [XmlArrayItem(typeof(ProcessingSection))]
        public ObservableCollection<ProcessingSection> Sections
        {
            get { return _sections; }
            set { SetProperty(ref _sections, value); }
        }

        public const string IsEditablePropertyName = "IsEditable";
        private bool _isEditable;

        /// <summary>
        /// XmlIgnore keeps this out of the saved XML, so a loaded manager starts with IsEditable
        /// false until something sets it.
        /// </summary>
        [XmlIgnore]
        public bool IsEditable
        {
            get { return _isEditable; }
            set { SetProperty(ref _isEditable, value); }
        }

    }
}
