/*
 * Wraps a TSimEdit to edit a TSimChina, reusing its grid while hiding the columns that do not
 * apply here and supplying its own default-value lookup through GetDefValuesDelegate. The
 * TSimChina, TypeIonization and Config dependency properties drive the work: a change to any of
 * them passes the new values to the shared CollectionConverter resource and brings the scans in
 * Tik or the Settings file name into line with the configuration through MSUtils. Scans can also
 * be rebuilt from a file chosen in an open-file dialog. Key handlers make grid text boxes commit
 * on Enter and insert separators.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Specialized;
using Rennodex.MSD.Settings.UI.Classes;
using CollectionConverter = Rennodex.MSD.Settings.UI.Classes.CollectionConverter;
using Microsoft.Win32;
using Rennodex.Analytic31.CommonClasses;

namespace Rennodex.MSD.Settings.UI.UserControls
{
	/// <summary>
	/// Interaction logic for TSimChinaEdit.xaml
	/// </summary>
    public partial class TSimChinaEdit : UserControl
    {
        /// <summary>
        /// The DataGrid that the XAML supplies to simEdit as InsertContent; the special column is
        /// looked up in it.
        /// </summary>
        private readonly DataGrid dGrid;
        private readonly CollectionConverter _converter;
        private readonly DataGridColumn _column;
        /// <summary>
        /// Static, so every instance shares one window, which is used as the owner of the open-file
        /// dialog.
        /// </summary>
        private static Window _window;

		public static readonly DependencyProperty TSimChinaProperty =
            DependencyProperty.Register("TSimChina", typeof(TSimChina), typeof(TSimChinaEdit),
			             new PropertyMetadata(null, TSimChinaChanged));

		public static readonly DependencyProperty TypeIonizationProperty =
            DependencyProperty.Register("TypeIonization", typeof(TypeIonization), typeof(TSimChinaEdit),
			             new PropertyMetadata(default(TypeIonization), TypeIonizationChanged));

		public static readonly DependencyProperty ConfigProperty =
            DependencyProperty.Register("Config", typeof(MSConfig), typeof(TSimChinaEdit),
			             new PropertyMetadata(null, ConfigChanged));

        public TSimChinaEdit()
		{
            // InitializeComponent must run first, because the resource lookup and simEdit below
            // rely on the loaded XAML.
            InitializeComponent();
            _converter = TryFindResource("CollectionConverter") as CollectionConverter;
            // Makes simEdit compute its default emission current and gain from this control's data
            // instead of its own TSim.
            simEdit.GetDefValuesDelegate = GetDefValues;
            simEdit.HideNonChinaColumns();
            // Takes the first DataGrid child of the Grid set as simEdit's InsertContent, or null
            // when there is none.
            dGrid = FindDataGrid(simEdit.InsertContent as Grid);
            _column = TSimEdit.FindSpecialColumn(dGrid);
        }

        public static Window Window
        {
            get { return _window; }
            set { _window = value; }
        }

        private DataGrid FindDataGrid(Grid grid)
        {
            foreach (var obj in grid.Children)
            {
                var dg = obj as DataGrid;
                if (dg != null) return dg;
            }

            return null;
        }
        
		private static void TSimChinaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((TSimChinaEdit)d).OnTSimChinaChanged();
		}

		private void OnTSimChinaChanged()
		{
			var ts = TSimChina;
			if (ts == null) return;

			// Removing the handler before adding it keeps a single subscription when the same
			// object is assigned again.
			ts.Tik.CollectionChanged -= Tik_CollectionChanged;
			ts.Tik.CollectionChanged += Tik_CollectionChanged;

			ts.PropertyChanged -= tSimChina_PropertyChanged;
			ts.PropertyChanged += tSimChina_PropertyChanged;

			SetupSettings();
		}

		private void tSimChina_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a Settings value cleared to null is handled; SetupSettings is then queued
			// through GuiUtils.BeginInvoke, so Settings is not reassigned inside its own change
			// notification.
			if (e.PropertyName == "Settings")
			{
				if (((TSimChina)sender).Settings == null)
				{
					GuiUtils.BeginInvoke(SetupSettings, 50);
				}
			}
		}

		/// <summary>
		/// Keeps Settings valid: when the current file is not found for this ionization type,
		/// polarity and configuration, it is replaced by the default file's name, or by null when
		/// there is no default.
		/// </summary>
		private void SetupSettings()
		{
			var ts = TSimChina;
			var c = Config;
			if (ts == null || c == null) return;

			if (!MSUtils.IsExists(ts.TypeIonization, ts.IonPolarity, c, ts.Settings))
			{
				var def = MSUtils.GetDefaultSettings(ts.TypeIonization, ts.IonPolarity, c);
				ts.Settings = (def == null) ? null : def.FileName;
			}
		}

		private void Tik_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			OnActualizeSettings();
		}

		public TSimChina TSimChina
		{
			get { return (TSimChina) GetValue(TSimChinaProperty); }
			set { SetValue(TSimChinaProperty, value); }
		}
		
		private static void TypeIonizationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((TSimChinaEdit)d).TypeIonizationChanged();
		}

		/// <summary>
		/// The converter gets the new type first, then every scan in Tik is brought into line with
		/// it; the extra-parameters column is hidden for EI and shown for any other type.
		/// </summary>
		private void TypeIonizationChanged()
		{
			_converter.TypeIonization = TypeIonization;
			OnActualizeSettings();
            
            if (_column != null)
                _column.Visibility = TypeIonization == TypeIonization.EI ? Visibility.Collapsed : Visibility.Visible;
		}

		public TypeIonization TypeIonization
		{
			get { return (TypeIonization) GetValue(TypeIonizationProperty); }
			set { SetValue(TypeIonizationProperty, value); }
		}
		
		/// <summary>
		/// Uses e.NewValue directly, so the converter receives the same value that SetupSettings
		/// then reads through Config.
		/// </summary>
		private static void ConfigChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((TSimChinaEdit)d)._converter.Config = e.NewValue as MSConfig;
		    ((TSimChinaEdit) d).SetupSettings();
		}

		public MSConfig Config
		{
            get { return (MSConfig)GetValue(ConfigProperty); }
            set { SetValue(ConfigProperty, value); }
		}

		/// <summary>
		/// Runs MSUtils.ActualizeScan on each Tik scan, and does nothing until both TSimChina and
		/// Config are set.
		/// </summary>
		private void OnActualizeSettings()
		{
			var ts = TSimChina;
			var c = Config;

			if (ts == null || c == null) return;

			foreach (var item in ts.Tik)
			{
				MSUtils.ActualizeScan(item, c, TypeIonization);
			}
        }
        
		/// <summary>
		/// Assigned as simEdit's default-value delegate. Tik's first scan is tried first, using its
		/// TuneFilename; failing that, the first entry of Scans with its Settings; otherwise
		/// ConverterResult.Default. The two booleans passed to Convert are whether the polarity is
		/// positive and whether the ionization is CI.
		/// </summary>
		public ConverterResult GetDefValues()
		{
			var c = Config;
			var ts = TSimChina;
			if (c == null || ts == null)
				return ConverterResult.Default;

			//Пытаемся найти дефолный settings у первого скана
            var item = ts.Tik.FirstOrDefault();
			if (item != null)
				return c.Convert(item.TuneFilename, item.IonPolarity == Polarity.Positive, 
					TypeIonization == TypeIonization.CI);

            //Пытаемся найти дефолный settings у первого скана
            var scanOld = System.Linq.Enumerable.FirstOrDefault(ts.Scans);
			if (scanOld != null)
				return c.Convert(scanOld.Settings, scanOld.IonPolarity == Polarity.Positive, 
					TypeIonization == TypeIonization.CI);

			return ConverterResult.Default;
		}

		public void Refresh()
		{
			simEdit.Refresh();
		}

		private void ButtonGenerateFromFileClick(object sender, RoutedEventArgs e)
		{
            var tSimChina = this.TSimChina;
            if(tSimChina == null) return;

            // A false or missing dialog result leaves the scans untouched.
            SystemDialogResult dr = GuiUtils.ShowOpenFileDialog(Window, null);
            if (dr.Result.GetValueOrDefault())
            {
                ChinaParsed.ConvertToDouble = (s) => Utils.ToDouble(s);
                var chinaParsedItems = ChinaParsed.GetFromFile(dr.FileName);

                // BeginUpdate and EndUpdate wrap the clear and refill, so the existing scans are
                // replaced as a whole by those read from the file.
                tSimChina.BeginUpdate();
                tSimChina.Scans.Clear();
                foreach (var chinaParsed in chinaParsedItems)
                {
                    tSimChina.Scans.Add(Convert(chinaParsed));
                }
                tSimChina.EndUpdate();
            }
		}

        /// <summary>
        /// Copies name, retention time, window width and the masses, placing the masses into a new
        /// array.
        /// </summary>
        private TSimScan Convert(ChinaParsed chinaParsed)
        {
            return new TSimScan
            {
                Name = chinaParsed.Name,
                RetentionTime = chinaParsed.RetentionTime,
                WindowWidth = chinaParsed.WindowWidth,
                Mass = chinaParsed.Mass.ToArray()
            };
        }

		/// <summary>
		/// Moves the caret to the end of any text, then focuses and selects everything, so typing
		/// replaces the current value.
		/// </summary>
		private void TxtBoxLoaded(object sender, RoutedEventArgs e)
		{
			var txtBox = sender as TextBox;

			if (txtBox == null) return;

			if (!String.IsNullOrEmpty(txtBox.Text))
				txtBox.CaretIndex = txtBox.Text.Length;
			txtBox.Focus();
			txtBox.SelectAll();
		}

		private void PreviewGridTextBoxKeyDown(object sender, KeyEventArgs e)
		{
			var txtBox = sender as TextBox;
			if (txtBox == null) return;

			switch (e.Key)
			{
				case Key.Return:
				{
					// Enter writes the text to its source at once instead of waiting for the
					// binding's usual update trigger.
					var bnd = txtBox.GetBindingExpression(TextBox.TextProperty);
					if (bnd != null)
						bnd.UpdateSource();
					break;
				}

				// The numeric keypad's decimal key always inserts a period; marking the event
				// handled stops the default character from also being typed.
				case Key.Decimal:
				{
					Utils.PutSymbol(txtBox, ".");
					e.Handled = true;
					break;
				}

				// A plain space becomes a comma and a space, which separates values typed into the
				// cell.
				case Key.Space:
				{
					Utils.PutSymbol(txtBox, ", ");
					e.Handled = true;
					break;
				}
			}
		}
	}
}
