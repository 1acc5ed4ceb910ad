/*
 * Builds one chromatogram selector per slot of Common.Model and stacks them as rows in grd. Each
 * row's height and each selector's visibility follow Model.CountVisible, so slots at an index of
 * CountVisible or above collapse. Each selector shows the title from Model.Titles at its index and
 * edits the Path of its ProjectInfo in both directions. It writes its chosen chromatograms back to
 * ProjectInfo.Chromatograms as a list of paths. The selections already stored are applied once,
 * when the selector is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Rennodex.Converter.Common.CommonControls;
using Rennodex.Converter.CommonTypes;
using CommonEngineEx.Classes;

namespace CommonEngineEx.UserControls
{
	/// <summary>
	/// Interaction logic for ChromatogramSelector.xaml
	/// </summary>
	public partial class ChromatogramSelector
	{
		public ChromatogramSelector()
		{
			InitializeComponent();
			CreateDataGrids();
		}

		private void CreateDataGrids()
		{
			var model = Common.Model;
			// Clearing first keeps the row count equal to CountSelect.
			grd.RowDefinitions.Clear();
			var cvt = new CountVisibleTo();
			for (int i = 0; i < model.CountSelect; i++)
			{
				var rd = new RowDefinition();
				// The converter gets the row index as its parameter. For example, with CountSelect
				// 3 and CountVisible 2, rows 0 and 1 get star height and row 2 gets height 0.
				BindingOperations.SetBinding(rd, RowDefinition.HeightProperty, new Binding("CountVisible") { Source = model, Converter = cvt, ConverterParameter = i });
				grd.RowDefinitions.Add(rd);
			}

			var converter = new ChromatogramBaseConverter();
			// Each selector's grid row is set explicitly, so where it is placed does not depend on
			// the order the loop adds it.
			for (int i = model.CountSelect - 1; i >= 0; i--)
			{
				var pi = model.Projects[i];
				var dg = new ChromatogramsSelector { SelectionMode = DataGridSelectionMode.Extended };
				dg.SetValue(Grid.RowProperty, i);
				// The indexed path reads Titles at this slot and updates when the whole Titles
				// array is replaced.
				BindingOperations.SetBinding(dg, ChromatogramsSelector.TitleProperty, new Binding($"Titles[{i}]") { Source = model });
				BindingOperations.SetBinding(dg, ChromatogramsSelector.ProjectPathProperty, new Binding("Path") { Source = pi, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Mode = BindingMode.TwoWay });
				// OneWayToSource sends the selector's selection to ProjectInfo only, and
				// ConvertBack turns it into paths. The forward Convert returns DoNothing, so the
				// control is never pushed from the model.
				BindingOperations.SetBinding(dg, ChromatogramsSelector.ChromatogramsProperty, new Binding("Chromatograms") { Source = pi, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Mode = BindingMode.OneWayToSource, Converter = converter});
				BindingOperations.SetBinding(dg, VisibilityProperty, new Binding("CountVisible") { Source = model, Converter = cvt, ConverterParameter = i });
				// Stored paths are applied after the binding is set, so the selector opens with
				// the earlier choices.
				dg.SelectChromatogramsByPath(pi.Chromatograms.ToArray());
				grd.Children.Add(dg);
			}
		}
	}

	public class CountVisibleTo : IValueConverter
	{
		/// <summary>
		/// The same two GridLength values are returned on every call.
		/// </summary>
		private GridLength normal = new GridLength(1, GridUnitType.Star);
		private GridLength collapsed = new GridLength(0);

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var count = (int)value;
			var index = (int)parameter;
			// A GridLength target gets star or zero height, and any other target gets a
			// Visibility. For example, index 2 with count 2 gives zero or Collapsed, and index 1
			// gives star or Visible.
			return targetType == typeof(GridLength) ? index < count ? normal : collapsed : index < count ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

	public class ChromatogramBaseConverter : IValueConverter
	{
		#region Implementation of IValueConverter

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return Binding.DoNothing;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A value that is not a sequence of ChromatogramBase returns DoNothing, so the stored
			// list is left as it is.
			var chromatogramBase = value as IEnumerable<ChromatogramBase>;
			if (chromatogramBase == null)
				return Binding.DoNothing;
			return chromatogramBase.Select(a => a.Path).ToList();
		}

		#endregion
	}
}
