/*
 * Edits an MSD settings object kept in Helper.MsdSettings through a WPF modal dialog: it binds
 * option lists and numeric values, keeps segments and scans numbered, and handles commands that
 * add and delete segments, scans and isotherms. Assigning Settings subscribes the window to the
 * settings object's collection, property, segment and ionization events. Those events drive
 * renumbering, reloading of the setup-file lists and a check that the last segment starts within
 * the analysis length. The constructor fills the file lists before any settings are assigned, and
 * WindowClosed removes the same subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using Rennodex.Common.Controls;
using Rennodex.MSD.Settings;
using Rennodex.MSD.Settings.UI;
using Microsoft.Win32;
using Utils = Rennodex.MSD.Settings.UI.Utils;

namespace TestSettings.ModalWindow
{
    public partial class WindowSetup : Window, INotifyPropertyChanged
    {
        private ActivePage _activePage;
        /// <summary>
        /// Emission current starts at 10 and gain at 100 until a binding writes these fields.
        /// </summary>
        private int _setupEmmisionCurrent = 10;
        private bool _isChemicalIonisationPresent;
        private double _setupGain = 100;

        /// <summary>
        /// Each getter runs a fresh iterator, so every enumeration yields the same fixed strings in
        /// the order shown.
        /// </summary>
        public IEnumerable<string> ItemsTypeLengthAnalys
        {
            get
            {
                yield return "Задаётся хроматографом";
                yield return "Задаётся МСД";
                yield return "Задаётся пользователем";
            }
        }

        public IEnumerable<string> ItemsTypeRegistration
        {
            get
            {
                yield return "Профиль";
                yield return "Центроид";
            }
        }

        public IEnumerable<string> ItemsCalibrationGas
        {
            get
            {
                yield return "Малый поток";
                yield return "Большой поток";
                yield return "Выкл.";
            }
        }

        public IEnumerable<string> ItemsCatode
        {
            get
            {
                yield return "Выкл.";
                yield return "Вкл.";
            }
        }

        public ActivePage ActivePage
        {
            get { return _activePage; }
            // The setter raises the notification even when the value has not changed.
            set
            {
                _activePage = value;
                OnPropertyChanged("ActivePage");
            }
        }

        public int SetupEmmisionCurrent
        {
            get { return _setupEmmisionCurrent; }
            set { _setupEmmisionCurrent = value; OnPropertyChanged("SetupEmmisionCurrent"); }
        }

        public bool IsChemicalIonisationPresent
        {
            get { return _isChemicalIonisationPresent; }
            set { _isChemicalIonisationPresent = value; OnPropertyChanged("IsChemicalIonisationPresent"); }
        }

        public double SetupGain
        {
            get { return _setupGain; }
            set { _setupGain = value; OnPropertyChanged("SetupGain"); }
        }

        /// <summary>
        /// The settings are not stored in the window but in Helper.MsdSettings.
        /// </summary>
        public MSDSettings Settings
        {
            get { return Helper.MsdSettings; }
            set
            {
                Helper.MsdSettings = value;
                // Removing each handler before adding it keeps exactly one registration when the
                // same settings object is assigned again.
                Helper.MsdSettings.Segments.CollectionChanged -= SegmentsCollectionChanged;
                Helper.MsdSettings.Segments.CollectionChanged += SegmentsCollectionChanged;
                Helper.MsdSettings.SegmentsChanged -= SettingsSegmentsChanged;
                Helper.MsdSettings.SegmentsChanged += SettingsSegmentsChanged;
                Helper.MsdSettings.PropertyChanged -= SettingsPropertyChanged;
                Helper.MsdSettings.PropertyChanged += SettingsPropertyChanged;
                Helper.MsdSettings.TypeIonizationChanged -= SettingsTypeIonizationChanged;
                Helper.MsdSettings.TypeIonizationChanged += SettingsTypeIonizationChanged;
                // Segments that already exist raise no CollectionChanged, so they are numbered and
                // their Scans hooked here.
                GenerateNumbers();
                OnPropertyChanged("Settings");
            }
        }

        /// <summary>
        /// This handler only shows a warning owned by this window. It changes no settings itself.
        /// </summary>
        private void SettingsTypeIonizationChanged(object sender)
        {
            MessageBox.Show(this, "Невозможно сканировать '-' ионы. Полярность ионов меняется на '+'", "Настройка метода МСД", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void SettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The three property names are tested independently, so each change reaches at most
            // one branch.
            if (e.PropertyName == "TypeIonization")
            {
                // A change of ionization type rebuilds the plain, CI+ and CI- setup-file lists.
                ReloadSettings();
            }
            if (e.PropertyName == "LengthAnalysis")
            {
                // The check is skipped while the window is hidden, so changes made before it is
                // shown raise no message box. WindowLoaded runs the check once it appears.
                if (!IsVisible)
                    return;
                CheckAllSegmentsLength();
            }
            if (e.PropertyName == "TypeLengthAnalysis")
            {
                // When the MSD sets the length, SessionTime is copied in. If the settings raise a
                // LengthAnalysis change for this, the branch above runs the length check.
                if (Settings.TypeLengthAnalysis == TypeLengthAnalysis.MSDSet)
                    Settings.LengthAnalysis = SessionTime;
            }
        }

  
        /// <summary>
        /// This is a plain property with no notification. Its value is read only when the length
        /// type switches to MSDSet, so it must be set beforehand.
        /// </summary>
        public double SessionTime { get; set; }

        private void SettingsSegmentsChanged(object sender)
        {
            CheckAllSegmentsLength();
        }

        /// <summary>
        /// Appends the top-level files of path, or none if the folder is missing. It drops the
        /// first entry named Utils.LastSettingFileName and appends the resource entry last. For
        /// example, a folder holding a.xml and that file yields [a.xml path, resource entry].
        /// </summary>
        private void CollectAllFiles(IList<string> collection,string path)
        {
            if (Directory.Exists(path))
            {
                foreach (string filePath in Directory.EnumerateFiles(path, "*", SearchOption.TopDirectoryOnly))
                {
                    collection.Add(filePath);
                }
            }
            var file = collection.FirstOrDefault(a => Path.GetFileName(a) == Utils.LastSettingFileName);
            if (!string.IsNullOrEmpty(file))
                collection.Remove(file);
            collection.Add(Rennodex.MSD.Settings.Properties.Resources.SettingsFile_SettingsFile_Текущая_настройка);
        }

        public void ReloadSettings()
        {
            // Each call replaces the three lists with new collections instead of clearing the old
            // ones.
            Helper.SetupsList = new ObservableCollection<string>();
            Helper.SetupListCIPlus = new ObservableCollection<string>();
            Helper.SetupListCIMinus = new ObservableCollection<string>();
            string path = Utils.MSDSettingsPath;
            CollectAllFiles(Helper.SetupsList, path);
            CollectAllFiles(Helper.SetupListCIPlus, Path.Combine(path, "CI+"));
            CollectAllFiles(Helper.SetupListCIMinus, Path.Combine(path, "CI-"));
            
        }

        /// <summary>
        /// Settings is not assigned here. A caller must assign it before any handler that reads
        /// Settings.Segments runs.
        /// </summary>
        public WindowSetup()
        {
            InitializeComponent();
            Closed += WindowClosed;
            ReloadSettings();
            OnPropertyChanged("SetupEmmisionCurrent");
            // If Version fails, the title is only the fixed prefix.
            Title = "Настройка метода МСД " + Version;
        }

        public string Version
        {
            get
            {
                try
                {
                    return Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Numbers are 1-based list positions. Removing the second of three segments renumbers the
        /// remaining two as 1 and 2.
        /// </summary>
        private void GenerateNumbers()
        {
            for (int i = 0; i < Settings.Segments.Count; i++)
            {
                Segment segment = Settings.Segments[i];
                segment.Scans.CollectionChanged -= Scans_CollectionChanged;
                segment.Scans.CollectionChanged += Scans_CollectionChanged;
                // A missing Tag is created from the segment's Scans. An existing Tag is cast to
                // BaseTag, so it must derive from it.
                if (segment.Tag == null) segment.Tag = new Tag(segment.Scans, null);
                ((BaseTag)segment.Tag).Number = i + 1;
            }
        }

        /// <summary>
        /// The sender is the changed Scans collection. After any change, all its scans are
        /// renumbered 1..n, and a BaseTag is created where one is missing.
        /// </summary>
        private void Scans_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var scans = (ObservableCollection<Scan>)sender;
            for (int i = 0; i < scans.Count; i++)
            {
                Scan scan = scans[i];
                if (scan.Tag == null) scan.Tag = new BaseTag();
                ((BaseTag)scan.Tag).Number = i + 1;
            }
        }

        private void SegmentsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            GenerateNumbers();
        }

        private void DeleteScanCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command is disabled when the only segment has no scans.
            if (Settings.Segments.Count == 1 && Settings.Segments[0].Scans.Count == 0)
                e.CanExecute = false;
            else
            {
                // A pending edit is committed first so the count below includes it.
                dGrid.CommitEdit();
                // The cast requires the grid's source to be an ObservableCollection<Scan>.
                var col = (ObservableCollection<Scan>)CollectionViewSource.GetDefaultView(dGrid.ItemsSource).SourceCollection;
                // The new-item row has an index equal to the count, so it is excluded. An index of
                // -1 still enables the command, but Executed then removes nothing.
                e.CanExecute = dGrid.SelectedIndex < col.Count;
            }
        }

        private void DeleteScanExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            var dgridControl = dGrid; 
            var collection = (ObservableCollection<Scan>)CollectionViewSource.GetDefaultView(dgridControl.ItemsSource).SourceCollection;
            // The bounds test excludes both no selection (-1) and the new-item row.
            if (dgridControl.SelectedIndex >= 0 && dgridControl.SelectedIndex < collection.Count)
            {
                collection.RemoveAt(dgridControl.SelectedIndex);
            }
            // The view is refreshed and focus is returned to the grid so keyboard work can
            // continue there.
            ICollectionView cv = CollectionViewSource.GetDefaultView(dGrid.ItemsSource);
            if (ReferenceEquals(cv, null)) return;
            cv.Refresh();
            dgridControl.Focus();
        }

        private void DGridPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // On a right-button press, any open cell edit is cancelled before the grid takes
            // focus.
            if (e.RightButton == MouseButtonState.Pressed)
            {
                dGrid.CancelEdit();
                dGrid.Focus();
            }
        }

        private void PreviewGridTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            var txtBox = sender as TextBox;
            if (ReferenceEquals(txtBox, null)) return;
            switch (e.Key)
            {
                // Return pushes the text to its source at once, without waiting for the binding's
                // normal update trigger.
                case Key.Return:
                    BindingExpression binding = txtBox.GetBindingExpression(TextBox.TextProperty);
                    if (binding != null) binding.UpdateSource();
                    break;
                // The numeric-pad decimal key always inserts "." whatever the keyboard culture.
                // Handled stops the original character.
                case Key.Decimal:
                    Utils.PutSymbol(txtBox, ".");
                    e.Handled = true;
                    break;
                // Space inserts ", " as a separator instead of a plain space.
                case Key.Space:
                    Utils.PutSymbol(txtBox, ", ");
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Same handling as the grid text boxes, but with no Space mapping.
        /// </summary>
        private void PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var txtBox = sender as TextBox;
            if (ReferenceEquals(txtBox, null)) return;
            switch (e.Key)
            {
                case Key.Return:
                    BindingExpression binding = txtBox.GetBindingExpression(TextBox.TextProperty);
                    if (binding != null) binding.UpdateSource();
                    break;
                case Key.Decimal:
                    Utils.PutSymbol(txtBox, ".");
                    e.Handled = true;
                    break;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [Localizable(false)]
        private void OnPropertyChanged(string propertyName)
        {
            // The null check covers the case where nothing is subscribed.
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void DeleteSegmentCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command stays disabled until at least two segments exist, so one segment always
            // remains.
            e.CanExecute = Settings != null && Settings.Segments.Count > 1;
        }

        private void DeleteSegmentExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Invoked from a list item, the command removes that item's segment. Otherwise it
            // removes the last one. Either removal renumbers through SegmentsCollectionChanged.
            if (e.OriginalSource.GetType() == typeof(ListBoxItem))
            {
                var item = ((Segment)((ListBoxItem)e.OriginalSource).Content);
                Settings.Segments.Remove(item);
                e.Handled = true;
            }
            else
            {
                Settings.Segments.Remove(Settings.Segments[Settings.Segments.Count - 1]);
            }
        }

        /// <summary>
        /// Returns true without checking when DirectInput.Exists or there are no segments. Only the
        /// last segment is compared: with LengthAnalysis 30 and the last BeginTime 32, it shows a
        /// message and returns false.
        /// </summary>
        public bool CheckAllSegmentsLength()
        {
            var ss = Settings.Segments.LastOrDefault();
            if (Settings.DirectInput.Exists) return true;
            if (ReferenceEquals(ss, null)) return true;
            if (ss.BeginTime > Settings.LengthAnalysis)
            {
                MessageBox.Show(Rennodex.MSD.Settings.UI.Properties.Resources.WindowSetup_TimeIsWrong, Rennodex.MSD.Settings.UI.Properties.Resources.WindowSetup_Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The new segment copies the last segment's current, gain, cathode and filter, starts one
        /// unit later and has an empty name. A last segment at 5 gives 6. Scans are not copied.
        /// </summary>
        private Segment GetNewSegment()
        {
            var res = new Segment();
            if (Settings.Segments.Count == 0) return res;
            Segment last = Settings.Segments.Last();
            res.BeginTime = last.BeginTime + 1;
            res.EmissionCurrent = last.EmissionCurrent;
            res.Gain = last.Gain;
            res.IsCatodeOn = last.IsCatodeOn;
            res.Name = string.Empty;
            res.XFilter = last.XFilter;
            return res;
        }


        private void BtnAddClick(object sender, RoutedEventArgs e)
        {
            // Adding is refused while the last segment fails the length check. The new segment is
            // then selected as the last list item.
            if (CheckAllSegmentsLength())
            {
                Settings.Segments.Add(GetNewSegment());
                lstSegment.SelectedIndex = lstSegment.Items.Count - 1;
            }
        }

        private void ButtonOkClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and returns the value to
            // the caller.
            DialogResult = true;
        }

        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void TxtBoxLoaded(object sender, RoutedEventArgs e)
        {
            var txtBox = sender as TextBox;
            if (ReferenceEquals(txtBox, null)) return;
            // The caret moves to the end, then focus and SelectAll make typing replace the whole
            // value.
            if (!string.IsNullOrEmpty(txtBox.Text)) txtBox.CaretIndex = txtBox.Text.Length;
            txtBox.Focus();
            txtBox.SelectAll();
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // This repeats the length check that was skipped while the window was hidden.
            CheckAllSegmentsLength();
        }

        private void WindowClosed(object sender, EventArgs e)
        {
            // The settings object can outlive the window, so every handler added in the Settings
            // setter and GenerateNumbers is removed here.
            var settings = Helper.MsdSettings;
            if (settings == null) return;
            settings.Segments.CollectionChanged -= SegmentsCollectionChanged;
            settings.SegmentsChanged -= SettingsSegmentsChanged;
            settings.PropertyChanged -= SettingsPropertyChanged;
            settings.TypeIonizationChanged -= SettingsTypeIonizationChanged;
            foreach (Segment segment in settings.Segments)
                segment.Scans.CollectionChanged -= Scans_CollectionChanged;
        }

        private void DeleteIsotermCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Whether the command is enabled is decided by Helper.IsNotNull on the isotherm grid's
            // selected items.
            e.CanExecute = Helper.IsNotNull(dgIso.SelectedItems);
        }

        private void DeleteIsotermExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            var dgridControl = dgIso;
            // This follows the scan deletion: a bounds-checked removal, then a view refresh and
            // focus back to the grid.
            var collection = (ObservableCollection<Isoterm>)CollectionViewSource.GetDefaultView(dgridControl.ItemsSource).SourceCollection;
            if (dgridControl.SelectedIndex >= 0 && dgridControl.SelectedIndex < collection.Count)
            {
                collection.RemoveAt(dgridControl.SelectedIndex);
            }
            ICollectionView cv = CollectionViewSource.GetDefaultView(dgridControl.ItemsSource);
            if (ReferenceEquals(cv, null)) return;
            cv.Refresh();
            dgridControl.Focus();
        }
    }
}
