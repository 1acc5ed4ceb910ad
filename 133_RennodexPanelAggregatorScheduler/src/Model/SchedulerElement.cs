/*
 * Abstract base for scheduler model objects, giving each one change notification, an
 * assembly-settable Parent link kept out of XML, and an Id.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Model
{
    [Serializable]
    public abstract class SchedulerElement: NotifyPropertyChanged
    {
        public static string IdPropertyName = "Id";

        private SchedulerElement _parent;

        [XmlIgnore]
        [Browsable(false)]
        public SchedulerElement Parent
        {
            get { return _parent; }
            internal protected set { _parent = value; }
        }


        /// <summary>
        /// "N" format yields 32 hex digits without hyphens.
        /// </summary>
        private string _id = Guid.NewGuid().ToString("N");

        public string Id
        {
            get { return _id; }
            set
            {
                SetProperty(ref _id, value, IdPropertyName);
            }
        }
    }
}
