/*
 * A named numeric value with a description, each stored as an XML attribute. Sections find
 * variables by their Id.
 */
using System.Xml.Serialization;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Events.Model
{
    public class ProcessingVariable : NotifyPropertyChanged
    {
        /// <summary>
        /// A new variable has Id "Value" until one is set. ProcessingSection matches on this Id
        /// with a case-sensitive string comparison.
        /// </summary>
        private string _id = "Value";

        [XmlAttribute]
        public string Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        private double _value;

        [XmlAttribute]
        public double Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }

        private string _description;

        [XmlAttribute]
        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }


    }
}
