using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using Rennodex.Chromatogram.Model.Helpers;

namespace Rennodex.Chromatogram.Model
{
    /// <summary>
    /// A named value attached to a peak or a chromatogram by processing and calculation modules.
    /// </summary>
    [Serializable]
    public class Extra : NotifyPropertyChanged, IOwnedItem
    {
        private object _value;

        public string Key { get; set; }
        public string Name { get; set; }
        public string Group { get; set; }

        public object Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        /// <summary>The Extras that holds this extra.</summary>
        [XmlIgnore]
        public object Owner { get; set; }

        public override string ToString()
        {
            return string.Format("{0}={1}", Key, Value);
        }
    }

    /// <summary>
    /// The extra values of a peak, a chromatogram or a process; keys are unique (see ExtrasHelper.AddOrSet).
    /// Each extra added gets this collection as its owner.
    /// </summary>
    [Serializable]
    public class Extras : ObservableCollection<Extra>, IOwnedItem
    {
        /// <summary>The object whose extras these are (e.g. a Process).</summary>
        [XmlIgnore]
        public object Owner { get; set; }

        /// <summary>The extra at index (the default accessor XmlSerializer looks for, under this class's indexer name).</summary>
        [System.Runtime.CompilerServices.IndexerName("ExtraByKey")]
        public new Extra this[int index]
        {
            get { return base[index]; }
            set { base[index] = value; }
        }

        /// <summary>The extra under key; null when there is none.</summary>
        [System.Runtime.CompilerServices.IndexerName("ExtraByKey")]
        public Extra this[string key]
        {
            get { return this.FirstOrDefault(e => e.Key == key); }
        }

        /// <summary>The extra kept under extra's key, or extra itself after adding it.</summary>
        public Extra Item(Extra extra)
        {
            var old = this[extra.Key];
            if (old != null) return old;
            Add(extra);
            return extra;
        }

        protected override void InsertItem(int index, Extra item)
        {
            if (item != null) item.Owner = this;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, Extra item)
        {
            if (item != null) item.Owner = this;
            base.SetItem(index, item);
        }
    }
}
