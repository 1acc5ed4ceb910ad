/*
 * Summarizes an observable collection of scans for display: MassString renders each scan's masses,
 * and Duration totals the scan lengths through an optional MSConfig. The constructor subscribes to
 * the collection, to every scan, to each single or range value and to the items of list values.
 * Collection changes and scan changes run the subscription pass again, and every notification not
 * named Tag raises change notifications for both properties. Bound text therefore follows edits at
 * any depth.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Markup;

namespace Rennodex.MSD.Settings.UI
{
    [Localizable(false)]
    public class Tag : BaseTag
    {
        private readonly ObservableCollection<Scan> _scans;
        private readonly MSConfig _config;
        public string MassString
        {
            get
            {
                var currentMass = string.Empty;

                // Example: a single mass 28, a range from 40 to 300 and a list of 18 and 32 give
                // "[28], [40-300], [18, 32]".
                foreach (var scan in _scans)
                {
                    var currentScanMass = string.Empty;
                    if (scan.Range is ISingleValue) currentScanMass = @"[" + (scan.Range as ISingleValue).Mass + @"]";
                    if (scan.Range is IRangeValue)
                        currentScanMass = @"[" + (scan.Range as IRangeValue).MinMass + @"-" +
                                          (scan.Range as IRangeValue).MaxMass + @"]";
                    if (scan.Range is IListValue)
                    {
                        currentScanMass = string.Empty;
                        foreach (var singleValue in (scan.Range as IListValue).Value)
                            currentScanMass = currentScanMass == string.Empty
                                                  ? @"[" + singleValue.Mass
                                                  : currentScanMass + @", " + singleValue.Mass;
                        currentScanMass += @"]";
                    }

                    currentMass = currentMass == string.Empty ? currentScanMass : currentMass + @", " + currentScanMass;
                }
                return currentMass;
            }
        }

        public string Duration
        {
            get
            {
                var tag = 0.0;
                var isFast = false;
                // Without a config, the total stays 0.0.
                if (!ReferenceEquals(_config, null))
                {
                    foreach (Scan scan in _scans)
                    {
                        tag += _config.Convert(scan.Range);
                        // One fast scan is enough for the whole tag to use the fast-scan format.
                        isFast |= scan.Range.FastScan;
                    }
                }
                // Both branches print the number with the invariant culture, so its decimal
                // separator is a period.
                return isFast
                           ? string.Format(Properties.Resources.Tag_ScanLengthFastFormat, tag.ToString(CultureInfo.InvariantCulture))
                           : string.Format(CultureInfo.InvariantCulture, Properties.Resources.Tag_ScanLength, tag);
            }
        }

        /// <summary>
        /// Each source is unhooked before it is hooked, so the pass can run after every change
        /// without stacking duplicate handlers from this tag.
        /// </summary>
        private void SubscibeAllEvents()
        {
            _scans.CollectionChanged -= CollectionChanged;
            _scans.CollectionChanged += CollectionChanged;
            foreach (Scan scan in _scans)
            {
                scan.PropertyChanged -= OnPropertyChanged;
                scan.PropertyChanged += OnPropertyChanged;
                // Single and range values hook their own PropertyChanged; a list value is hooked
                // through its item collection and each item instead.
                if (scan.Range is ISingleValue)
                {
                    scan.Range.PropertyChanged -= OnPropertyChanged;
                    scan.Range.PropertyChanged += OnPropertyChanged;
                }
                if (scan.Range is IRangeValue)
                {
                    scan.Range.PropertyChanged -= OnPropertyChanged;
                    scan.Range.PropertyChanged += OnPropertyChanged;
                }
                if (scan.Range is IListValue)
                {
                    ((ListValue) scan.Range).Value.CollectionChanged -= CollectionChanged;
                    ((ListValue) scan.Range).Value.CollectionChanged += CollectionChanged;
                    foreach (SingleValue singleValue in ((ListValue) scan.Range).Value)
                    {
                        singleValue.PropertyChanged -= OnPropertyChanged;
                        singleValue.PropertyChanged += OnPropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// The scan collection is stored by reference, so later edits to it reach this tag through
        /// CollectionChanged.
        /// </summary>
        public Tag(ObservableCollection<Scan> collection, MSConfig config = null)
        {
            _config = config;
            _scans = collection;
            SubscibeAllEvents();
        }

        #region Events Handlers

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Tag") return;
            // A scan may have been given a new range, which must be hooked up as well.
            if (sender is Scan) SubscibeAllEvents();
            CallChanged();
        }

        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Handles both the scan collection and the item collections of list values, so new
            // items are hooked before both texts are refreshed.
            SubscibeAllEvents();
            CallChanged();
        }

        #endregion

        /// <summary>
        /// Public, so a refresh of both texts can also be requested from outside.
        /// </summary>
        public void CallChanged()
        {
            OnPropertyChanged("MassString");
            OnPropertyChanged("Duration");
        }
    }
}
