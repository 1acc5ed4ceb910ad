/*
 * Watches an MSDSettings and an MSConfig and reacts to their changes. It sets the RefreshAnalyse
 * flag, which is notified through INotifyPropertyChanged, when segments change, when a segment's
 * BeginTime changes, when a TSim scan's RetentionTime or WindowWidth changes, and when the
 * settings' ScanType or LengthAnalysis changes. Assigning Settings hooks the settings, each
 * existing segment and TSim scan, and later additions through collection events; assigning Config
 * hooks config changes. Both paths then show or hide the chemical-ionisation grid rows and run
 * CorrectSettings, which re-derives LengthAnalysis. Around a segment sort, the segment editor's
 * current selection is stored and then restored. The value converters below serve bindings for
 * ionisation, gas reagent, length-analysis and scan-type display.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Rennodex.MSD.Settings.UI.Classes;

namespace Rennodex.MSD.Settings.UI.UserControls
{
    /// <summary>
    /// Interaction logic for MSDMode.xaml
    /// </summary>
    public partial class MSDMode : INotifyPropertyChanged
    {
        #region DependencyProperties

        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register("Settings", typeof(MSDSettings), typeof(MSDMode), new UIPropertyMetadata(null, SettingsChanged));

        private static void SettingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MSDMode)d).OnSettingsChanged();
        }

        private void OnSettingsChanged()
        {
            var settings = Settings;
            if (ReferenceEquals(settings, null)) return;
            // Each remove-then-add pair keeps a single subscription if the same settings object is
            // assigned again.
            settings.PropertyChanged -= Settings_PropertyChanged;
            settings.PropertyChanged += Settings_PropertyChanged;
            settings.SegmentsBeginSort -= Settings_SegmentsBeginSort;
            settings.SegmentsBeginSort += Settings_SegmentsBeginSort;
            settings.SegmentsEndSort -= Settings_SegmentsEndSort;
            settings.SegmentsEndSort += Settings_SegmentsEndSort;

            // Segments already in the collection are hooked here, and segments added later are
            // hooked in segments_CollectionChanged.
            var segments = settings.Segments;
            segments.CollectionChanged -= segments_CollectionChanged;
            segments.CollectionChanged += segments_CollectionChanged;
            foreach (var segment in segments)
            {
                SubscribeSegment(segment);
            }

            var scans = settings.TSim.Scans;
            scans.CollectionChanged -= tSimScans_CollectionChanged;
            scans.CollectionChanged += tSimScans_CollectionChanged;
            foreach (var scan in scans)
            {
                SubscribeScan(scan);
            }

            // Both calls return early unless Config is also set, so whichever of Settings and
            // Config arrives second does the real work.
            SetupCIRowVisibility();
            CorrectSettings();
        }

        private void tSimScans_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var items = e.NewItems;
            // Only added scans need hooking; a removal carries no NewItems, so the method returns
            // here.
            if (ReferenceEquals(items, null)) return;
            foreach (var item in items)
            {
                // An item that is not a TSimScan becomes null, which SubscribeScan ignores.
                var ts = item as TSimScan;
                SubscribeScan(ts);
            }
        }

        private void segments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every collection change sets the flag, including removals and moves, before any new
            // segments are hooked.
            RefreshAnalyse = true;
            var items = e.NewItems;
            if (!ReferenceEquals(items, null))
            {
                foreach (var item in items)
                {
                    var segment = item as Segment;
                    SubscribeSegment(segment);
                }
            }
        }

        /// <summary>
        /// Remove-then-add lets a scan reached both by the initial pass and by a collection event
        /// keep a single handler.
        /// </summary>
        private void SubscribeScan(TSimScan simScan)
        {
            if (ReferenceEquals(simScan, null)) return;
            simScan.PropertyChanged -= simScan_PropertyChanged;
            simScan.PropertyChanged += simScan_PropertyChanged;
        }

        private void simScan_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RetentionTime" || e.PropertyName == "WindowWidth")
                RefreshAnalyse = true;
        }

        private void SubscribeSegment(Segment segment)
        {
            if (ReferenceEquals(segment, null)) return;
            segment.PropertyChanged -= segment_PropertyChanged;
            segment.PropertyChanged += segment_PropertyChanged;
        }

        private void segment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "BeginTime")
                RefreshAnalyse = true;
        }

        /// <summary>
        /// The restore is queued through BeginInvoke instead of being called directly, so it runs
        /// after the current sort handling returns. The store in Settings_SegmentsBeginSort, by
        /// contrast, runs at once.
        /// </summary>
        private void Settings_SegmentsEndSort(object sender)
        {
            Dispatcher.BeginInvoke(new Action(segmentsEdit.RestoreCurrentSegment));
        }

        private void Settings_SegmentsBeginSort(object sender)
        {
            segmentsEdit.StoreCurrentSegment();
        }

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ScanType")
            {
                RefreshAnalyse = true;
            }
            // A change to the length source re-derives the length, whereas a change to the length
            // itself only marks the analysis for refresh.
            if (e.PropertyName == "TypeLengthAnalysis")
                CorrectSettings();

            if (e.PropertyName == "LengthAnalysis")
                RefreshAnalyse = true;
        }

        public MSDSettings Settings
        {
            get { return (MSDSettings)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }

        public static readonly DependencyProperty ConfigProperty = DependencyProperty.Register("Config", typeof(MSConfig), typeof(MSDMode), new UIPropertyMetadata(null, ConfigChanged));

        private static void ConfigChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MSDMode)d).OnConfigChanged();
        }

        private void OnConfigChanged()
        {
            // A cleared Config is skipped, as in the other handlers.
            var config = Config;
            if (ReferenceEquals(config, null)) return;
            config.PropertyChanged -= Config_PropertyChanged;
            config.PropertyChanged += Config_PropertyChanged;

            SetupCIRowVisibility();
            CorrectSettings();
        }

        private void Config_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ChemicalIonisationPresent")
                SetupCIRowVisibility();
            // SessionTime feeds the SameChrom length, and DirectInputType is copied onto the
            // settings' direct input inside CorrectSettings.
            if (e.PropertyName == "SessionTime" || e.PropertyName == "DirectInputType")
                CorrectSettings();
        }

        private void SetupCIRowVisibility()
        {
            var config = Config;
            if (ReferenceEquals(config, null)) return;

            var visible = config.ChemicalIonisationPresent;

            // One flag drives all three rows: Auto height shows them and zero height collapses
            // them.
            rowType.Height = rowGas.Height = rowGasReagent.Height = visible ? AutoLength : ZeroLength;

            var settings = Settings;
            // When chemical ionisation is absent, the settings are forced back to EI, so they
            // never keep CI while the CI rows are hidden.
            if (!ReferenceEquals(settings, null) && !config.ChemicalIonisationPresent)
                settings.TypeIonization = TypeIonization.EI;
        }

        private static readonly GridLength ZeroLength = new GridLength(0d);
        private static readonly GridLength ScaleLength = new GridLength(1d, GridUnitType.Star);
        private static readonly GridLength AutoLength = new GridLength(1d, GridUnitType.Auto);

        #endregion

        /// <summary>
        /// Backing field for RefreshAnalyse.
        /// </summary>
        private bool _refreshAnalyse;

        /// <summary>
        /// Derives LengthAnalysis from the chosen source. For example, with
        /// TypeLengthAnalysis.SameChrom and a config SessionTime of 30, LengthAnalysis becomes
        /// 30. Other length types are left alone.
        /// </summary>
        private void CorrectSettings()
        {
            var settings = Settings;
            var config = Config;

            if (ReferenceEquals(settings, null) || ReferenceEquals(config, null)) return;

            switch (settings.TypeLengthAnalysis)
            {
                case TypeLengthAnalysis.SameChrom:
                    settings.LengthAnalysis = config.SessionTime;
                    break;

                case TypeLengthAnalysis.MSDSet:
                    // MSDSet takes its length from the settings' own DirectInput rather than from
                    // the config.
                    settings.LengthAnalysis = settings.DirectInput.DirectInputTime;
                    break;
            }

            // When direct input is absent, an MSDSet choice is switched to SameChrom later through
            // the dispatcher. The MSDSet branch above has already run, so LengthAnalysis holds
            // DirectInputTime until then. If the settings report the TypeLengthAnalysis change,
            // Settings_PropertyChanged reruns this method, and it then takes the SameChrom branch
            // and uses SessionTime.
            if (!config.DirectInputPresent && settings.TypeLengthAnalysis == TypeLengthAnalysis.MSDSet)
                Dispatcher.BeginInvoke((Action)delegate { settings.TypeLengthAnalysis = TypeLengthAnalysis.SameChrom; });

            // While direct input is present, every call queues a copy of the config's
            // DirectInputType onto the settings' direct input.
            if (config.DirectInputPresent)
                Dispatcher.BeginInvoke((Action)delegate
                {
                    settings.DirectInput.Type = config.DirectInputType;
                });
        }

        public MSConfig Config
        {
            get { return (MSConfig)GetValue(ConfigProperty); }
            set { SetValue(ConfigProperty, value); }
        }

        public bool RefreshAnalyse
        {
            get { return _refreshAnalyse; }
            // The setter notifies on every assignment, even when the value is unchanged, so
            // repeated true assignments each notify.
            set
            {
                _refreshAnalyse = value;
                OnPropertyChanged("RefreshAnalyse");
            }
        }

        public MSDMode()
        {
            InitializeComponent();

            #region Code behind

            // Each constructed control registers getter and setter pairs under these keys. The
            // setters cast, so stored values must be a bool for ShowMore and a double for
            // ScanTime.
            Storage.UniversalStorage.Register("ShowMore", () => CommonData.Gui.ShowMore, a => CommonData.Gui.ShowMore = (bool)a);
            Storage.UniversalStorage.Register("ScanTime", () => CommonData.Gui.ScanTime, a => CommonData.Gui.ScanTime = (double)a);

            #endregion
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The conversion runs before ScanType is reset to Normal, so it sees the settings in
            // their previous scan type; the editor then selects its first segment.
            TSimConverter.ToOriginalMSDSettings(Settings, Config, true);
            Settings.ScanType = ScanType.Normal;
            segmentsEdit.SelectFirst();
        }

        private void ButtonScanTimeClick(object sender, RoutedEventArgs e)
        {
            // In Normal mode, scan lengths are recomputed on every scan of every segment, and each
            // segment's Tag is told of the change before the editor refreshes.
            if (Settings.ScanType == ScanType.Normal)
            {
                SetupScanTime(Settings);
                foreach (var segment in Settings.Segments)
                {
                    var tag = segment.Tag as Tag;
                    // Segments whose Tag is not a Tag object get no change call.
                    if (!ReferenceEquals(tag, null))
                    {
                        tag.CallChanged();
                    }
                }

                segmentsEdit.Refresh();
            }
            else
            {
                var tsim = Settings.TSim;
                foreach (var scan in tsim.Scans)
                {
                    // Each TSim scan is converted into items that are placed in a temporary Scan's
                    // Range. SetupLength runs on that Scan, and the ScanLength values of the
                    // converted items are then read back, in item order, into scan.Length. The
                    // temporary Scan is not kept.
                    var convert = TSimConverter.FromTSimScan(scan);

                    var array = convert.ToArray();
                    var ts = new Scan();
                    var range = new ListValue();
                    range.AddRange(array);
                    ts.Range = range;

                    // Uses the same CommonData.Gui.ScanTime as the Normal path in SetupScanTime.
                    TSimConverter.SetupLength(ts, CommonData.Gui.ScanTime, Config);

                    scan.Length = array.Select(a => a.ScanLength).ToArray();
                }

                tsimEdit.Refresh();
            }
        }

        private void SetupScanTime(MSDSettings settings)
        {
            var segments = settings.Segments;
            foreach (var segment in segments)
            {
                var scans = segment.Scans;
                foreach (var scan in scans)
                {
                    TSimConverter.SetupLength(scan, CommonData.Gui.ScanTime, Config);
                }
            }
        }
    }

    public class IonizationTypeConverter : IValueConverter
    {
        /// <summary>
        /// Returns true for CI and false for any other ionisation type; a value that fails the cast
        /// yields Visibility.Visible instead.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var ionizationType = (TypeIonization)value;
                return ionizationType == TypeIonization.CI;
            }
            catch (Exception)
            {
                return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class GasReagentConverter : IMultiValueConverter
    {
        private static GasReagentConverter _instance;

        public static GasReagentConverter Instance
        {
            get
            {
                // Creates one shared instance on first access and returns that same instance
                // afterwards.
                return _instance ?? (_instance = new GasReagentConverter());
            }
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (ReferenceEquals(values, null)) return Binding.DoNothing;
            // Binding.DoNothing leaves the target unchanged while any bound source is still
            // unresolved.
            if (values.Any(a => a == DependencyProperty.UnsetValue)) return Binding.DoNothing;

            var type = (TypeIonization)values[0];
            var reagent = (GasReagent)values[1];

            // values[0] is the ionisation type and values[1] is the reagent. For example, CI with
            // Argon gives false, CI with any other reagent gives true, and EI always gives false.
            return (type == TypeIonization.CI && reagent != GasReagent.Argon);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class TypeLengthAnalyseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var typeLength = (TypeLengthAnalysis)value;

            // Compares the enum name with the parameter text. For example, a parameter of
            // "SameChrom" makes the element visible only while the value is SameChrom.
            return (typeLength.ToString() == parameter.ToString())
                       ? Visibility.Visible
                       : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class LengthAnalyseConverter : IMultiValueConverter
    {
        private Brush _red = new SolidColorBrush(Colors.Red);
        private Brush _normal = new SolidColorBrush(Colors.Black);

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (ReferenceEquals(values, null)) return Binding.DoNothing;
            if (values.Any(a => a == DependencyProperty.UnsetValue)) return Binding.DoNothing;

            // values[1] must be the settings and values[2] the config; a wrong type at either
            // position yields DoNothing.
            var settings = values[1] as MSDSettings;
            var config = values[2] as MSConfig;

            if (ReferenceEquals(settings, null) || ReferenceEquals(config, null)) return Binding.DoNothing;

            // With exactly three values, the text is black only when LengthAnalysis is strictly
            // greater than MaxSegmentsTime(null, true), so a length equal to that time shows red.
            // Any other count of values gives black.
            if (values.Length == 3)
                return settings.LengthAnalysis > settings.MaxSegmentsTime(null, true)
                           ? _normal
                           : _red;

            return _normal;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class ScanTypeToVisibility : IValueConverter
    {
        private static ScanTypeToVisibility _instance;
        public static ScanTypeToVisibility Instance
        {
            get
            {
                return _instance ?? (_instance = new ScanTypeToVisibility());
            }
        }

        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The match uses Equals, so the parameter must be the same type as the value; a string
            // parameter never equals an enum value.
            return value.Equals(parameter) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returning DoNothing means edits on the target never flow back to the source.
            return Binding.DoNothing;
        }

        #endregion
    }
}
