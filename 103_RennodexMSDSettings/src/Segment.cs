/*
 * Extends BaseSegment with a name, a begin time, a tag that is not serialized, and an observable
 * list of Scans that it watches. Each scan added to the list gets a handler that raises
 * ScanTypeChanged when its Range changes, and a default SingleValue range if its current range is
 * none of the three known kinds. After each add, NeedRecalcTimeInAllSegments is raised once.
 * SubscribeEvents removes handlers before adding them, so calling it repeatedly never attaches a
 * handler twice.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Rennodex.MSD.Settings
{
    /// <summary>
    /// Параметры сегмента анализа
    /// </summary>
    [Serializable]
    public class Segment : BaseSegment
    {
        #region Constants

        /// <summary>
        /// The BeginTime setter notifies under this name, and MSDSettingsVerify matches the same
        /// text as a literal.
        /// </summary>
        public const string BeginTimeStr = "BeginTime";

        #endregion

        #region Fields
        // Имя фрагмента
        private string _name;

        #region External diagrams
        // Стартовое время
        private double _beginTime = 0;
        #endregion External diagrams

        /// <summary>
        /// Тэг для связи с объектом XIC
        /// </summary>
        [NonSerialized]
        private object _tag;

        #endregion
        #region Events
        /// <summary>
        /// Marked NonSerialized so that subscribers are left out when a segment is serialized.
        /// </summary>
        [field: NonSerialized]
        public event VoidDelegate ScanTypeChanged;

        [field: NonSerialized]
        public event VoidDelegate NeedRecalcTimeInAllSegments;
        #endregion Events

        #region Properties

        // Список сканов
        public ObservableCollection<Scan> Scans { get; private set; }
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Notifies on every assignment, with no equality check, so MSDSettingsVerify signals a
        /// timing change even when the value is unchanged.
        /// </summary>
        public double BeginTime
        {
            get { return _beginTime; }
            set
            {
                _beginTime = value;
                OnPropertyChanged(BeginTimeStr);
            }
        }

        /// <summary>
        /// Пользовательский тэг
        /// </summary>
        public object Tag
        {
            get { return _tag; }
            set
            {
                _tag = value;
                OnPropertyChanged("Tag");
            }
        }

        #endregion
        #region Constructors

        public Segment()
            : base()
        {
            // Scans must exist before SubscribeEvents attaches to it. The private setter keeps the
            // collection the same object that the handler is attached to.
            Scans = new ObservableCollection<Scan>();
            SubscribeEvents();
        }

        #endregion Constructors

        #region Public Methods
        public void SubscribeEvents()
        {
            // Removing before adding leaves exactly one subscription however many times this
            // method runs.
            Scans.CollectionChanged -= ScansCollectionChanged;
            Scans.CollectionChanged += ScansCollectionChanged;

            foreach (Scan scan in Scans)
            {
                scan.PropertyChanged -= scan_PropertyChanged;
                scan.PropertyChanged += scan_PropertyChanged;
                scan.SubscribeEvents();
            }
        }
        #endregion

        #region Events Evoking Methods
        protected void OnScanTypeChanged()
        {
            var handler = ScanTypeChanged;
            if (handler != null)
                handler(this);
        }
        #endregion Events Evoking Methods  

        #region Events Handlers

        void scan_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to Range raise ScanTypeChanged.
            if (e.PropertyName == "Range")
                OnScanTypeChanged();
        }

        void ScansCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add is handled here. Other actions, Replace among them, neither attach handlers
            // nor raise the recalculation event.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var newItem in e.NewItems)
                {
                    var scan = (Scan)newItem;

                    scan.PropertyChanged -= scan_PropertyChanged;
                    scan.PropertyChanged += scan_PropertyChanged;

                    // A range that matches none of the three interfaces, including a null range,
                    // is replaced by a default single-mass range with mass 1, scan length 0.1 and
                    // SIM width 1. The Range handler is attached just above, so if Scan notifies
                    // for Range, this assignment also raises ScanTypeChanged.
                    if (!(scan.Range is ISingleValue)
                        && !(scan.Range is IRangeValue)
                        && !(scan.Range is IListValue))
                    {
                        scan.Range = new SingleValue
                        {
                            Mass = 1d,
                            ScanLength = 0.1,
                            SimWidth = 1d,
                        };
                    }
                }

                // Raised once per Add notification, after every new scan in it has been handled.
                OnNeedRecalcTimeInAllSegments();
            }
        }

        #endregion Events Handlers

        #region Private Methods
        /// <summary>
        /// Public, so code outside the class can also request a recalculation; the segment passes
        /// itself as the sender.
        /// </summary>
        public void OnNeedRecalcTimeInAllSegments()
        {
            var handler = NeedRecalcTimeInAllSegments;
            if (handler != null)
                handler(this);
        }

        #endregion Private Methods    
    }
}
