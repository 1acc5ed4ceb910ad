/*
 * Holds one scan's settings: a name, the range parameter, the ion polarity, the tune file and a
 * runtime-only tag. Assigning a range corrects its scan length at once. Changing the polarity
 * clears the tune file. SubscribeEvents re-hooks list ranges, whose item events must be attached
 * explicitly. Scan exposes its own NeedRecalcTimeInAllSegments event, which is raised through the
 * public OnNeedRecalcTimeInAllSegments.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;

namespace Rennodex.MSD.Settings
{
    [Serializable]
    public class Scan : INotifyPropertyChanged
    {
        public const string IonPolarityStr = "IonPolarity";
        public const string TuneFilenameStr = "TuneFilename";

        public Scan()
        {
        }

        /// <summary>
        /// Returns the smallest positive integer mass that no entry matches exactly. For example,
        /// masses 1, 2 and 4 give 3. A list of 1200 or more entries short-circuits to 1.
        /// </summary>
        private int FindFreeMass(ObservableCollection<SingleValue> listValues)
        {
            const int maxMass = 1200;
            if (listValues.Count >= maxMass)
                return 1;
            var isFind = true;
            var result = 1;
            while (isFind)
            {
                isFind = false;
                if (listValues.Any(t => t.Mass == result))
                {
                    result++;
                    isFind = true;
                }
            }
            return result;
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        private RangeParameter _range;
        public RangeParameter Range
        {
            get { return _range; }
            set
            {
                _range = value;
                // Out-of-limit scan lengths are corrected at assignment time, before listeners are
                // told about the new range.
                if (_range != null)
                    _range.CorrectScanLength();
                OnPropertyChanged("Range");
            }
        }

        private Polarity _ionPolarity = Polarity.Positive;
        public Polarity IonPolarity
        {
            get { return _ionPolarity; }
            set
            {
                // Only a real change clears the tune file, so reassigning the same polarity keeps
                // it.
                if (value == _ionPolarity)
                    return;
                _ionPolarity = value;
                // Subscribers see the TuneFilename change before the IonPolarity change.
                TuneFilename = null;
                OnPropertyChanged(IonPolarityStr);
            }
        }

        private string _tuneFilename;
        public string TuneFilename
        {
            get { return _tuneFilename; }
            set
            {
                _tuneFilename = value;
                OnPropertyChanged(TuneFilenameStr);
            }
        }

        /// <summary>
        /// Runtime-only; dropped on serialization.
        /// </summary>
        [NonSerialized]
        private object _tag;
        public object Tag
        {
            get { return _tag; }
            set
            {
                _tag = value;
                OnPropertyChanged("Tag");
            }
        }

        public void SubscribeEvents()
        {
            // Only list ranges need item subscriptions; the other shown types do nothing here.
            if (Range is IListValue)
                Range.SubscribeEvents();
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [Localizable(false)]
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        [field: NonSerialized]
        public event VoidDelegate NeedRecalcTimeInAllSegments;

        public void OnNeedRecalcTimeInAllSegments()
        {
            if (NeedRecalcTimeInAllSegments != null)
                NeedRecalcTimeInAllSegments(this);
        }
    }
}
