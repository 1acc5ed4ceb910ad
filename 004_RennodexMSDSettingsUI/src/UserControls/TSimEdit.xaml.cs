/*
 * Edits the scans of a TSim in a DataGrid and keeps each scan's settings in line with the Config
 * and TypeIonization dependency properties through MSUtils. The control subscribes to the scan
 * collection, to each scan and to the configuration's settings-file updates; new scans or polarity
 * changes reset a scan, while configuration changes actualize every scan and raise
 * ActualizeSettings. It also works out default emission current and gain, either through
 * GetDefValuesDelegate or from its own scans, and publishes them with INotifyPropertyChanged. A
 * host can place extra content through InsertContent and InsertHeaderContent, and hide columns
 * with HideNonChinaColumns.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Rennodex.MSD.Settings.UI.Classes;
using CollectionConverter = Rennodex.MSD.Settings.UI.Classes.CollectionConverter;

namespace Rennodex.MSD.Settings.UI.UserControls
{
	/// <summary>
	/// Interaction logic for TSimEdit.xaml
	/// </summary>
	public partial class TSimEdit : UserControl, INotifyPropertyChanged
	{
		public static readonly DependencyProperty TSimProperty =
			DependencyProperty.Register("TSim", typeof(TSim), typeof(TSimEdit),
			             new UIPropertyMetadata(null, TSimChanged));

		public static readonly DependencyProperty TypeIonizationProperty =
			DependencyProperty.Register("TypeIonization", typeof(TypeIonization),
			                            typeof(TSimEdit),
			                            new UIPropertyMetadata(default(TypeIonization),
			                                                   TypeIonizationChanged));

		public static readonly DependencyProperty ConfigProperty =
			DependencyProperty.Register("Config", typeof(MSConfig), typeof(TSimEdit),
			                            new UIPropertyMetadata(null, ConfigChanged));

		public static readonly DependencyProperty InsertContentProperty =
			DependencyProperty.Register("InsertContent",
			                            typeof(object),
			                            typeof(TSimEdit)
				, new PropertyMetadata(null));

		public static readonly DependencyProperty InsertHeaderContentProperty =
			DependencyProperty.Register("InsertHeaderContent",
			                            typeof(object),
			                            typeof(TSimEdit)
				, new PropertyMetadata(null));
		/// <summary>
		/// The extra-parameters column, whose visibility follows the ionization type and
		/// HideNonChinaColumns.
		/// </summary>
		private readonly DataGridColumn _column;
		private readonly CollectionConverter _converter;
		/// <summary>
		/// When set, this replaces the control's own lookup of default values in GetDefValues.
		/// </summary>
		public Func<ConverterResult> GetDefValuesDelegate;

		public TSimEdit()
		{
			InitializeComponent();
            
			_converter = TryFindResource("CollectionConverter") as CollectionConverter;
            _column = FindSpecialColumn(dGrid);
		}

        //Для использавания в других компонентах
        public static DataGridColumn FindSpecialColumn(DataGrid dataGrid)
        {
            // The special column is the first column with a non-empty HeaderStringFormat; the
            // method returns null when no column has one.
            ObservableCollection<DataGridColumn> collection = dataGrid.Columns;
            //ищем колонку с доп параметрами
            foreach (DataGridColumn column in collection)
            {
                if (!String.IsNullOrEmpty(column.HeaderStringFormat))
                {
                    return column;
                }
            }

            return null;
        }
		
		public void Refresh()
		{
			// Called twice so that a pending cell edit and then its row edit are both committed
			// before the view is refreshed.
			dGrid.CommitEdit();
			dGrid.CommitEdit();
			var view = CollectionViewSource.GetDefaultView(dGrid.ItemsSource);
            if(view == null) return;
            view.Refresh();
		}

		private void ActualizeScans()
		{
			var ts = TSim;
			if (ts == null) return;
			var items = ts.Scans;
			// Config may be null here, since it is passed to MSUtils unchecked.
			foreach (var item in items)
			{
				MSUtils.ActualizeScan(item, Config, TypeIonization);
			}

			Refresh();
		}

		public TSim TSim
		{
			get { return (TSim) GetValue(TSimProperty); }
			set { SetValue(TSimProperty, value); }
		}

		private static void TSimChanged(DependencyObject d,
		                                DependencyPropertyChangedEventArgs e)
		{
			((TSimEdit)d).OnTSimChanged();
		}

		private void OnTSimChanged()
		{
			var ts = TSim;
			// Each scan already in the collection is subscribed, after removing any earlier
			// subscription so that one is never added twice.
			if (ts != null)
			{
				var scans = ts.Scans;

				scans.CollectionChanged -= scans_CollectionChanged;
				scans.CollectionChanged += scans_CollectionChanged;

			    foreach (var simScan in scans)
			    {
			        simScan.PropertyChanged -= SimScanPropertyChanged;
			        simScan.PropertyChanged += SimScanPropertyChanged;
			    }
			}

			// These run even when TSim is null: ActualizeSettingsFiles then returns at once, and
			// FillDefValues falls back to the delegate or the default result.
			ActualizeSettingsFiles();
			FillDefValues();
		}

		private void scans_CollectionChanged(object sender,
		                                     NotifyCollectionChangedEventArgs e)
		{
			// Defaults are recomputed whenever the collection changes, including on removals,
			// which have no NewItems.
			FillDefValues();
			if (e.NewItems != null)
			{
				foreach (var item in e.NewItems)
				{
					var scan = item as TSimScan;
					if (scan == null) continue;

					// A newly added scan is reset to the configuration's defaults for the current
					// ionization type before it is watched.
					MSUtils.ResetScan(scan, Config, TypeIonization);

					scan.PropertyChanged -= SimScanPropertyChanged;
					scan.PropertyChanged += SimScanPropertyChanged;
					FillDefValues();
				}
			}
		}

		private void SimScanPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IonPolarity")
			{
				var scan = (TSimScan)sender;
			    // Unsubscribing during the reset stops property changes raised by ResetScan from
			    // re-entering this handler; the handler is added back afterwards.
			    scan.PropertyChanged -= SimScanPropertyChanged;
				MSUtils.ResetScan(scan, Config, TypeIonization);

				scan.PropertyChanged += SimScanPropertyChanged;
			}

			// These properties can change which scan starts first, so the default values are
			// recomputed.
			if (e.PropertyName == "RetentionTime" || e.PropertyName == "WindowWidth")
				FillDefValues();
		}
		
		private static void TypeIonizationChanged(DependencyObject d,
		                                          DependencyPropertyChangedEventArgs e)
		{
			((TSimEdit)d).TypeIonizationChanged();
		}

		private void TypeIonizationChanged()
		{
			_converter.TypeIonization = TypeIonization;
			ActualizeScans();
            
            if (_column != null)
                _column.Visibility = TypeIonization == TypeIonization.EI || _isHidden ? Visibility.Collapsed : Visibility.Visible;
		}

		public TypeIonization TypeIonization
		{
			get { return (TypeIonization)GetValue(TypeIonizationProperty); }
			set { SetValue(TypeIonizationProperty, value); }
		}

		private static void ConfigChanged(DependencyObject d,
		                                  DependencyPropertyChangedEventArgs e)
		{
			((TSimEdit)d).OnConfigChanged();
		}

		private void OnConfigChanged()
		{
			// The converter gets the new configuration before the defaults and the scans are
			// worked out again.
			_converter.Config = Config;
			FillDefValues();
			var c = Config;
			if (c != null)
			{
				// Watches for changes to the configuration's settings files, so the scans are
				// actualized again when they happen.
				c.SettingsFilesUpdated -= config_SettingsFilesUpdated;
				c.SettingsFilesUpdated += config_SettingsFilesUpdated;
			}

			ActualizeSettingsFiles();
		}

		private void config_SettingsFilesUpdated()
		{
			ActualizeSettingsFiles();
		}

		/// <summary>
		/// Needs both TSim and Config; after each scan is actualized, listeners of
		/// ActualizeSettings are told, and TSimChinaEdit may update further scans in response.
		/// </summary>
		private void ActualizeSettingsFiles()
		{
			var ts = TSim;
			var c = Config;
			if (ts == null || c == null) return;

		    var scans = ts.Scans;
			foreach (var simScan in scans)
			{
				MSUtils.ActualizeScan(simScan, c, TypeIonization);
			}

			OnActualizeSettings();
		}

		private void OnActualizeSettings()
		{
			if (ActualizeSettings != null)
				ActualizeSettings();
		}

		public event Action ActualizeSettings;

		public MSConfig Config
		{
			get { return (MSConfig)GetValue(ConfigProperty); }
			set { SetValue(ConfigProperty, value); }
		}

		public int DefEmmissionCurrent
		{
			get { return _defEmmissionCurrent; }
			set { _defEmmissionCurrent = value; OnPropertyChanged("DefEmmissionCurrent"); }
		}

		/// <summary>
		/// Starting value, kept until FillDefValues first assigns a result.
		/// </summary>
		private int _defEmmissionCurrent = -99999;

		public double DefGain
		{
			get { return _defGain; }
			set { _defGain = value; OnPropertyChanged("DefGain"); }
		}

		private double _defGain = Double.NaN;

		public object InsertContent
		{
			get { return GetValue(InsertContentProperty); }
			set { SetValue(InsertContentProperty, value); }
		}

		public object InsertHeaderContent
		{
			get { return GetValue(InsertHeaderContentProperty); }
			set { SetValue(InsertHeaderContentProperty, value); }
		}
		
		/// <summary>
		/// A set delegate takes over fully; otherwise the first scan's Settings and polarity give
		/// the result, and ConverterResult.Default is returned when data is missing or the list is
		/// empty.
		/// </summary>
		protected ConverterResult GetDefValues(){
			var d = GetDefValuesDelegate;
			if (d != null) return d();

			var c = Config;
			var ts = TSim;
			if (c == null || ts == null)
				return ConverterResult.Default;

			//Пытаемся найти дефолный settings
			var item = ts.Scans.FirstOrDefault();
			if (item != null)
				return c.Convert(item.Settings, item.IonPolarity == Polarity.Positive, 
					TypeIonization == TypeIonization.CI);
			return ConverterResult.Default;
		}

	    private bool _isHidden = false;
		/// <summary>
		/// Collapses the settings, polarity and length columns at once; _isHidden only takes effect
		/// on the special column at the next ionization type change.
		/// </summary>
		public void HideNonChinaColumns()
		{
		    _isHidden = true;
			settingsColumn.Visibility = Visibility.Collapsed;
			polarityColumn.Visibility = Visibility.Collapsed;
			lengthColumn.Visibility = Visibility.Collapsed;
		}

		
		/// <summary>
		/// If the first lookup gives a real result, it is replaced by one from the scan with the
		/// smallest StartTime. For example, with start times 5, 2 and 8, the scan at 2 supplies
		/// Settings and polarity. A fake result is published unchanged.
		/// </summary>
		private void FillDefValues()
		{
			var res = GetDefValues();

			if (!res.IsFake())
			{
				var c = Config;
				var ts = TSim;
				if (c != null && ts != null)
				{
 					var scans = ts.Scans;
					TSimScan firstScan = null;
					foreach (var scan in scans)
					{
						if (firstScan == null) firstScan = scan;
						if (scan.StartTime < firstScan.StartTime) firstScan = scan;
					}
					//Пытаемся найти дефолный settings
					if (firstScan != null)
					{
						res = c.Convert(firstScan.Settings, firstScan.IonPolarity == Polarity.Positive,
							TypeIonization == TypeIonization.CI);
					}
				}
			}

			// The cast to int drops any fractional part of the emission current.
			DefEmmissionCurrent = (int)res.DefEmmissionCurrent;
			DefGain = res.DefGain;
		}
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
