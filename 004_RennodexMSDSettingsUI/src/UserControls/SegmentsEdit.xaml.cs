/*
 * A WPF control for editing a collection of segments, each holding scans, in a master list plus a
 * detail grid. Setting the Segments, Config, TypeIonization or FastScan dependency properties runs
 * callbacks that hook collection and property events, number segments and scans from 1, resync
 * scans with the config through MSUtils, and recompute the default gain and emission current for
 * the selected segment's first scan. The current item of the "Master" view is the selected
 * segment, and most methods read it. ScanToNumber shows each scan's number from its tag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Rennodex.MSD.Settings.UI.Classes;
using CollectionConverter = Rennodex.MSD.Settings.UI.Classes.CollectionConverter;
using Rennodex.MSD.Settings.UI.Properties;

namespace Rennodex.MSD.Settings.UI.UserControls
{
    public partial class SegmentsEdit : UserControl, INotifyPropertyChanged
    {
        #region Constants
        /// <summary>
        /// Property name raised through OnPropertyChanged so bindings re-read CanAddScan; it must
        /// match that property's name.
        /// </summary>
        public const string CanAddScanStr = "CanAddScan";

        /// <summary>
        /// Starting values that stay in place until FillDefValues first overwrites them through the
        /// public setters.
        /// </summary>
        private int _defEmmissionCurrent = -99999;
        private double _defGain = double.NaN;
        #endregion

        # region Properties

        public static readonly DependencyProperty SegmentsProperty;
        public static readonly DependencyProperty ConfigProperty;
        public static readonly DependencyProperty TypeIonizationProperty;
        public static readonly DependencyProperty FastScanProperty;
        public static readonly DependencyProperty ShowMoreProperty;
        /// <summary>
        /// Set in the constructor to the first grid column with a HeaderStringFormat; it is hidden
        /// when the ionization type is EI.
        /// </summary>
        private readonly DataGridColumn _column;
        private readonly CollectionConverter _converter;
        /// <summary>
        /// Its View's current item is the selected segment that CanAddScan, FillDefValues,
        /// AddSegment and the store/restore pair work on.
        /// </summary>
        private readonly CollectionViewSource _master;

        /// <summary>
        /// Assigning a new Segments collection reruns Init, so that collection is hooked, synced
        /// with the config and numbered.
        /// </summary>
        private static void SegmentsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (SegmentsEdit) d;
            control.Init();
        }

        public ObservableCollection<Segment> Segments
        {
            get { return (ObservableCollection<Segment>) GetValue(SegmentsProperty); }
            set { SetValue(SegmentsProperty, value); }
        }

        private static void Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (SegmentsEdit) d;
            control.ConfigChanged();
        }

        public MSConfig Config
        {
            get { return (MSConfig)GetValue(ConfigProperty); }
            set { SetValue(ConfigProperty, value); }
        }

        private static void TypeIonizationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (SegmentsEdit) d;
            control.TypeIonizationChanged();
        }

        /// <summary>
        /// The converter gets the new type before the scans are actualized and reset. ResetScans
        /// then rewrites every scan and posts a Refresh.
        /// </summary>
        private void TypeIonizationChanged()
        {
            _converter.TypeIonization = TypeIonization;
            ActualizeSettingsFiles();
            _column.Visibility = TypeIonization == TypeIonization.EI ? Visibility.Collapsed : Visibility.Visible;
            ResetScans();
        }

        public TypeIonization TypeIonization
        {
            get { return (TypeIonization)GetValue(TypeIonizationProperty); }
            set { SetValue(TypeIonizationProperty, value); }
        }

        public IEnumerable<string> ItemsCatode
        {
            get
            {
                yield return Properties.Resources.WindowSetup_CatodeOff;
                yield return Properties.Resources.WindowSetup_CatodeOn;
            }
        }
        
        private static void FastScanChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (SegmentsEdit) d;
            control.OnFastScanChanged();
        }

        private void OnFastScanChanged()
        {
            OnPropertyChanged(CanAddScanStr);
        }

        /// <summary>
        /// Without fast scan this is always true. With fast scan it is true only while the selected
        /// segment has no scans, so a segment holds at most one scan; for example, FastScan with
        /// one scan gives false. With no view or no selection it falls back to !FastScan.
        /// </summary>
        public bool CanAddScan
        {
            get
            {
                var view = _master.View;
                if (ReferenceEquals(view, null))
                    return !FastScan;
                var segment = view.CurrentItem as Segment;
                if (ReferenceEquals(segment, null))
                    return !FastScan;
                return !FastScan || segment.Scans.Count == 0;
            }
        }

        public bool FastScan
        {
            get { return (bool) GetValue(FastScanProperty); }
            set { SetValue(FastScanProperty, value); }
        }

        public bool ShowMore
        {
            get { return (bool) GetValue(ShowMoreProperty); }
            set { SetValue(ShowMoreProperty, value); }
        }

        public int DefEmmissionCurrent
        {
            get { return _defEmmissionCurrent; }
            set
            {
                _defEmmissionCurrent = value;
                OnPropertyChanged("DefEmmissionCurrent");
            }
        }

        public double DefGain
        {
            get { return _defGain; }
            set
            {
                _defGain = value;
                OnPropertyChanged("DefGain");
            }
        }
        # endregion

        # region Contructors
        /// <summary>
        /// Registers the properties with defaults of null, EI and false, and binds AddSegment and
        /// RemoveSegment once per class, so every instance handles these commands.
        /// </summary>
        static SegmentsEdit()
        {
            SegmentsProperty = DependencyProperty.Register("Segments", typeof (ObservableCollection<Segment>),
                                                           typeof (SegmentsEdit),
                                                           new UIPropertyMetadata(null, SegmentsChanged));
            ConfigProperty = DependencyProperty.Register("Config", typeof(MSConfig),
                                                           typeof(SegmentsEdit),
                                                           new UIPropertyMetadata(null, Changed));
            TypeIonizationProperty =
                DependencyProperty.Register("TypeIonization", typeof (TypeIonization), typeof (SegmentsEdit),
                                            new UIPropertyMetadata(TypeIonization.EI, TypeIonizationChanged));

            FastScanProperty =
                DependencyProperty.Register("FastScan", typeof(bool), typeof(SegmentsEdit),
                                            new UIPropertyMetadata(false, FastScanChanged));
            ShowMoreProperty = DependencyProperty.Register("ShowMore", typeof(bool), typeof(SegmentsEdit),
                                new PropertyMetadata(false));

			CommandManager.RegisterClassCommandBinding(typeof(SegmentsEdit),
				new CommandBinding(MSCommands.AddSegment, (sender, e) => ((SegmentsEdit)sender).AddSegment()));
			CommandManager.RegisterClassCommandBinding(typeof(SegmentsEdit),
				new CommandBinding(MSCommands.RemoveSegment, (sender, e) => ((SegmentsEdit)sender).RemoveSegment(),
					  (sender, e) => e.CanExecute = ((SegmentsEdit)sender).CanRemoveSegment()));
		}

		/// <summary>
		/// Removal is offered only while a segment is selected and more than one is listed, so the
		/// command can never empty the list.
		/// </summary>
		private bool CanRemoveSegment()
		{
			return !ReferenceEquals(lstSegment, null) && lstSegment.SelectedItem != null && lstSegment.Items.Count > 1;
		}

		private void RemoveSegment()
		{
			var segment = lstSegment.SelectedItem as Segment;
			if (ReferenceEquals(segment, null))
				return;

			Segments.Remove(segment);
		}

		/// <summary>
		/// After the append, the new last segment is made current so the detail grid shows it.
		/// Without Segments nothing happens.
		/// </summary>
		private void AddSegment()
		{
			var segments = Segments;
			if (ReferenceEquals(segments, null))
				return;

			segments.Add(GetNewSegment());
			var view = _master.View;
			if (ReferenceEquals(view, null))
				return;

			view.MoveCurrentTo(segments.Last());
		}

		/// <summary>
		/// An empty list yields a default Segment. Otherwise the new segment copies settings from
		/// the last one and starts 1.0 later, so a last BeginTime of 5.0 gives 6.0. Scans and the
		/// name are not copied.
		/// </summary>
		private Segment GetNewSegment()
		{
			var segments = Segments;
			var segment = new Segment();
			if (segments.Count == 0)
				return segment;

			var lastSegment = segments.Last();
			segment.BeginTime = lastSegment.BeginTime + 1.0;
			segment.EmissionCurrent = lastSegment.EmissionCurrent;
			segment.Gain = lastSegment.Gain;
			segment.IsCatodeOn = lastSegment.IsCatodeOn;
			segment.Name = string.Empty;
			segment.XFilter = lastSegment.XFilter;

			return segment;
		}
		#endregion

		# region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			// The handler is read once into a local so an unsubscribe between the check and the
			// call can't leave it null.
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		private Segment _currentSegment;
		/// <summary>
		/// Pairs with RestoreCurrentSegment: it remembers the selected segment so the selection can
		/// be put back after the view is refreshed or rebuilt.
		/// </summary>
		public void StoreCurrentSegment()
		{
			var view = _master.View;
			if (ReferenceEquals(view, null))
				return;
			_currentSegment = view.CurrentItem as Segment; 
		}

		public void RestoreCurrentSegment()
		{
			// Does nothing unless a segment was stored and the view exists.
			if (ReferenceEquals(_currentSegment, null))
				return;

			var view = _master.View;
			if (ReferenceEquals(view, null))
				return;

			view.MoveCurrentTo(_currentSegment);
		}
        
		#endregion

        # region Constructors

        public SegmentsEdit()
        {
            InitializeComponent();
            // Both resources are looked up by key in the control's XAML and stay null if the key
            // is missing.
            _converter = TryFindResource("CollectionConverter") as CollectionConverter;
            _master = TryFindResource("Master") as CollectionViewSource;
            var columns = dGrid.Columns;
            foreach (var col in columns)
            {
                // The first column that has a HeaderStringFormat becomes the one hidden when the
                // ionization type is EI.
                if (string.IsNullOrEmpty(col.HeaderStringFormat))
                    continue;
                _column = col;
                break;
            }
        }
        #endregion

        # region Private methods

        public void Refresh()
        {
            // A parameterless DataGrid.CommitEdit commits one edit level per call, so the second
            // call commits the row after the first has committed the cell. Only then is the
            // default view refreshed and the defaults recomputed.
            dGrid.CommitEdit();
            dGrid.CommitEdit();
            CollectionViewSource.GetDefaultView(dGrid.ItemsSource).Refresh();
            FillDefValues();
        }

        public void SelectFirst()
        {
            // Assumes the master view already exists.
            _master.View.MoveCurrentToFirst();
        }

        private void ResetScans()
        {
            var segments = Segments;
            if(ReferenceEquals(segments, null))
            	return;

            foreach(var segment in segments)
            {
                var scans = segment.Scans;
                foreach (var scan in scans)
                {
                	MSUtils.ResetScan(scan, Config, TypeIonization);
                }
            }
            // Refresh is posted to the dispatcher rather than called here, so it runs after the
            // current property-change work has finished.
            Dispatcher.BeginInvoke(new Action(Refresh));
        }
		
        /// <summary>
        /// Uses the selected segment's first scan, passing its tune file, whether its polarity is
        /// positive and whether the type is CI to config.Convert. A missing Segments, Config, view,
        /// selection or scan leaves ConverterResult.Default.
        /// </summary>
        private void FillDefValues()
        {
			var result = ConverterResult.Default;
            var segments = Segments;
            var config = Config;
            var view = _master.View;
            if (!ReferenceEquals(segments, null) && !ReferenceEquals(config, null) && !ReferenceEquals(view, null))
            {
            	var segment = view.CurrentItem as Segment;
            	if(!ReferenceEquals(segment, null))
            	{
            		var scan = segment.Scans.FirstOrDefault();
            		if (!ReferenceEquals(scan, null))
            			result = config.Convert(scan.TuneFilename, scan.IonPolarity == Polarity.Positive,
            				                                 TypeIonization == TypeIonization.CI);
            	}
            }
			DefGain = result.DefGain;
			// The cast truncates toward zero, so 12.9 becomes 12.
			DefEmmissionCurrent = (int) result.DefEmmissionCurrent;
		}	
		
		/// <summary>
		/// Every call builds a fresh Tag for each segment from its scans and Config and gives it a
		/// 1-based number. Detaching before attaching keeps exactly one CollectionChanged handler
		/// per scans collection, however often this runs.
		/// </summary>
		private void GenerateNumbers()
		{
			var segments = Segments;
			if(ReferenceEquals(segments, null))
				return;

			for (var segmentIndex = 0; segmentIndex < segments.Count; segmentIndex++)
			{
				var segment = Segments[segmentIndex];
				var scans = segment.Scans;
				scans.CollectionChanged -= ScansCollectionChanged;
				scans.CollectionChanged += ScansCollectionChanged;

				segment.Tag = new Tag(scans, Config);
				// ReSharper disable PossibleNullReferenceException
				((BaseTag)segment.Tag).Number = segmentIndex + 1;
				// ReSharper restore PossibleNullReferenceException

				GenerateScansNumbers(scans);
			}


		}

		/// <summary>
		/// Numbers follow position, so the third scan gets 3. An existing tag is kept and
		/// renumbered, and a BaseTag is created only when the tag is null.
		/// </summary>
		private void GenerateScansNumbers(ObservableCollection<Scan> scans)
		{
			for (var scanIndex = 0; scanIndex < scans.Count; scanIndex++)
			{
				var scan = scans[scanIndex];
				if (scan.Tag == null)
					scan.Tag = new BaseTag();
				// ReSharper disable PossibleNullReferenceException
				((BaseTag) scan.Tag).Number = scanIndex + 1;
				// ReSharper restore PossibleNullReferenceException
			}
		}

		# region Events handler
		/// <summary>
		/// Any change to a scans collection renumbers it. Each added scan is reset to the current
		/// config and ionization, hooked once, and the defaults are recomputed. CanAddScan is
		/// re-raised because it depends on the scan count under fast scan.
		/// </summary>
		private void ScansCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			GenerateScansNumbers((ObservableCollection<Scan>) sender);
			if (!ReferenceEquals(e.NewItems,null))
			{
				foreach (var item in e.NewItems)
				{
					var scan = item as Scan;
				    if (ReferenceEquals(scan, null))
				        continue;
				    MSUtils.ResetScan(scan, Config, TypeIonization);
				    scan.PropertyChanged -= ScanPropertyChanged;
				    scan.PropertyChanged += ScanPropertyChanged;
				    FillDefValues();
				}
			}

            OnPropertyChanged(CanAddScanStr);
		}

		private void ScanPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var scan = sender as Scan;
			if (ReferenceEquals(scan, null))
				return;
			if (e.PropertyName == "IonPolarity")
			{
				// The handler is unhooked while ResetScan runs so the property changes it makes
				// don't re-enter here, then it is hooked again.
				scan.PropertyChanged -= ScanPropertyChanged;
				MSUtils.ResetScan(scan, Config, TypeIonization);
				scan.PropertyChanged += ScanPropertyChanged;
				Refresh();
			}
			// A tune file change affects only the defaults shown, not the scan itself.
			if (e.PropertyName == "TuneFilename")
			{
				FillDefValues();
			}
		}

		/// <summary>
		/// Any change to the segment list renumbers every segment, so removing the first one shifts
		/// the rest down by one.
		/// </summary>
		private void SegmentsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			GenerateNumbers();
		}

		/// <summary>
		/// Hooks the collection and every existing scan once. It then actualizes the scans against
		/// the config before numbering them and filling the defaults.
		/// </summary>
		private void Init()
		{
			var segments = Segments;
			if (ReferenceEquals(segments, null))
				return;

			segments.CollectionChanged -= SegmentsCollectionChanged;
			segments.CollectionChanged += SegmentsCollectionChanged;
			foreach (var segment in segments)
			{
				var scans = segment.Scans;
				foreach (var scan in scans)
				{
					scan.PropertyChanged -= ScanPropertyChanged;
					scan.PropertyChanged += ScanPropertyChanged;
				}
			}
			ActualizeSettingsFiles();
			GenerateNumbers();
			FillDefValues();
			OnPropertyChanged(CanAddScanStr);
		}

		/// <summary>
		/// The converter sees the new config before anything else runs. SettingsFilesUpdated is
		/// hooked once on the new config, and renumbering gives each segment a tag built with that
		/// config.
		/// </summary>
		private void ConfigChanged()
		{
			_converter.Config = Config;
            FillDefValues();
			var config = Config;
			if (!ReferenceEquals(config, null))
			{
				config.SettingsFilesUpdated -= config_SettingsFilesUpdated;
				config.SettingsFilesUpdated += config_SettingsFilesUpdated;
			}
			ActualizeSettingsFiles();
			GenerateNumbers();
		}

		private void config_SettingsFilesUpdated()
		{
			ActualizeSettingsFiles();
		}

		/// <summary>
		/// Needs both Segments and Config. Segments whose Scans is null are skipped.
		/// </summary>
		private void ActualizeSettingsFiles()
		{
			var segments = Segments;
			var config = Config;
			if(ReferenceEquals(segments, null) || ReferenceEquals(config,null))
				return;

			foreach(var segment in segments)
			{
				var scans = segment.Scans;
				if (ReferenceEquals(scans, null))
					continue;
				foreach (var scan in scans)
				{
					MSUtils.ActualizeScan(scan, config, TypeIonization);
				}
			}
		}

		/// <summary>
		/// The editor takes focus with all of its text selected. The caret is moved to the end
		/// first.
		/// </summary>
		private void TxtBoxLoaded(object sender, RoutedEventArgs e)
		{
			var textBox = sender as TextBox;
			if (ReferenceEquals(textBox, null))
				return;
			if (!string.IsNullOrEmpty(textBox.Text))
				textBox.CaretIndex = textBox.Text.Length;
			textBox.Focus();
			textBox.SelectAll();
		}

		private void PreviewGridTextBoxKeyDown(object sender, KeyEventArgs e)
		{
			var textBox = sender as TextBox;
			if (ReferenceEquals(textBox, null))
				return;
			switch (e.Key)
			{
				// Enter pushes the text to the bound source at once instead of waiting for the
				// binding's usual update.
				case Key.Enter:
					var binding = textBox.GetBindingExpression(TextBox.TextProperty);
					if (binding != null)
						binding.UpdateSource();
					break;
				// The keypad decimal key always inserts ".", and Space inserts ", ". Both are
				// marked handled so the key itself isn't typed.
				case Key.Decimal:
					Utils.PutSymbol(textBox, ".");
					e.Handled = true;
					break;
				case Key.Space:
					Utils.PutSymbol(textBox, ", ");
					e.Handled = true;
					break;
			}
		}

		/// <summary>
		/// Both CanAddScan and the defaults depend on which segment is selected.
		/// </summary>
		private void lstSegment_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			OnPropertyChanged(CanAddScanStr);
			FillDefValues();
		}
		#endregion
		#endregion
    }

    /// <summary>
    /// A value that isn't a Scan, such as the grid's new-item row, shows "*". A scan without a
    /// BaseTag tag shows an empty string, and any other scan shows its number. Conversion is
    /// one-way only.
    /// </summary>
    public class ScanToNumber : IValueConverter
    {
        #region Convert and ConvertBack
        public object Convert(object value,Type targetType,object parameter, System.Globalization.CultureInfo culture)
        {
            var scan = value as Scan;
            if (ReferenceEquals(scan,null))
                return "*";
            var number = scan.Tag as BaseTag;
            if (ReferenceEquals(number, null))
                return string.Empty;
            return number.Number;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
