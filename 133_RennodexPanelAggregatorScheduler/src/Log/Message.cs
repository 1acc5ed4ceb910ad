/*
 * Defines a logged message with its time, text, format arguments as strings, error flag and
 * source. It also defines the observable collection that events and the log writer keep these
 * messages in.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Rennodex.Panel.Aggregator.Scheduler.Log
{
    public class SmartMessage
    {
        public DateTime Time { get; set; }

        public string Value { get; set; }

        public string[] Params { get; set; }

        public bool IsError { get; set; }

        public string Source { get; set; }
    }

    [XmlInclude(typeof(SmartMessage)), XmlInclude(typeof(SmartMessage))]
    public class Messages : ObservableCollection<SmartMessage>
    {
    }
}
