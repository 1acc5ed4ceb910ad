/*
 * Edits a programmable parameter whose assigned value is a flat array read in repeating sections,
 * one entry per name in its ProgInfo. ProgParamConverter wraps that array in a ProgParams
 * collection for the grid. The editor buttons add or remove single values or whole sections. When
 * the control unloads, the item values are written back to the Param captured on load. Because
 * ConvertBack does nothing, that unload step is the only path that stores edits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.GCEmulator.VirtualChromatograph.UI
{
	/// <summary>
	/// One row of the grid; every setter raises PropertyChanged so bound cells update.
	/// </summary>
	public class ProgParam : System.ComponentModel.INotifyPropertyChanged
	{
		private string _name;
		private object _value;
		private Type _type;
		private string _format;

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
				PropertyChanged.Raise(this, "Name");
			}
		}

		public object Value
		{
			get { return _value; }
			set
			{
				_value = value;
				PropertyChanged.Raise(this, "Value");
			}
		}

		public Type Type
		{
			get { return _type; }
			set
			{
				_type = value;
				PropertyChanged.Raise(this, "Type");
			}
		}

		public string Format
		{
			get { return _format; }
			set
			{
				_format = value;
				PropertyChanged.Raise(this, "Format");
			}
		}
	}

	public sealed class ProgParams : ObservableCollection<ProgParam>
	{
		private readonly object[] _values;
		private readonly ProgInfo _info;

		/// <summary>
		/// Each element of values becomes one row. Name, Type and Format are filled by
		/// RefreshParams, not by the caller.
		/// </summary>
		public ProgParams(object[] values, ProgInfo info)
		{
			_values = values;
			_info = info;

			foreach (var value in values)
			{
				Add(new ProgParam
				{
					Value = value
				});
			}

			RefreshParams();
			CollectionChanged += OnSelfCollectionChanged;
		}

		public ProgInfo Info
		{
			get { return _info; }
		}

		private void OnSelfCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			RefreshParams();
		}

		/// <summary>
		/// Names repeat by position modulo Names.Count. With names [A, B] and five rows the names
		/// are A, B, A, B, A. Running on every collection change keeps names aligned after rows are
		/// added or removed.
		/// </summary>
		private void RefreshParams()
		{
			for (int i = 0; i < Count; i++)
			{
				this[i].Name = _info.Names[i % _info.Names.Count];
				this[i].Type = ((ParamInfo)_info).Type;
				this[i].Format = ((ParamInfo)_info).Format;
			}
		}
	}

	public class ProgParamConverter : System.Windows.Data.IValueConverter
	{
		/// <summary>
		/// Each call builds a fresh ProgParams from a copy of param.Assigned. Any missing piece, or
		/// any exception, leaves the target unchanged.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			try
			{
				var param = value as Param;
				if (param == null)
				{
					return System.Windows.Data.Binding.DoNothing;
				}

				var info = param.Info as ProgInfo;
				if (info == null)
				{
					return System.Windows.Data.Binding.DoNothing;
				}

				if (param.Assigned == null)
				{
					return System.Windows.Data.Binding.DoNothing;
				}

				return new ProgParams(((System.Collections.IEnumerable)param.Assigned).Cast<object>().ToArray(), info);
			}
			catch
			{
				return System.Windows.Data.Binding.DoNothing;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return System.Windows.Data.Binding.DoNothing;
		}
	}

	/// <summary>
	/// Interaction logic for ProgrammableParamsEditor.xaml
	/// </summary>
	public partial class ProgrammableParamsEditor : UserControl
	{
		private Param _param;

		public ProgrammableParamsEditor()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The button's Tag string chooses the action; unknown tags do nothing.
		/// </summary>
		private void OnProgManipulationsClick(object sender, RoutedEventArgs e)
		{
			var source = sender as Button;
			if (source == null)
			{
				return;
			}

			var observable = GrdParams.ItemsSource as ProgParams;
			if (observable == null)
			{
				return;
			}

			string tag = (string) source.Tag;
			switch (tag)
			{
				case "AddValue":
					observable.Add(new ProgParam
					{
						Value = ActivatorHelper.CreateInstance(((ParamInfo)observable.Info).Type)
					});
					break;
				case "AddSection":
					// Fills up to the next section boundary. With 3 names and 4 rows, 3 - 1 = 2
					// rows are added. When the count is already a multiple of 3, a full section of
					// 3 is added.
					var rest = observable.Info.Names.Count - observable.Count % observable.Info.Names.Count;
					for (int i = 0; i < rest; i++)
						observable.Add(new ProgParam
						{
							Value = ActivatorHelper.CreateInstance(((ParamInfo)observable.Info).Type)
						});
					break;
				case "DeleteValue":
					if (observable.Any())
						observable.RemoveAt(observable.Count - 1);
					break;
				case "DeleteSection":
					// Removes the trailing partial section. With 3 names, 7 rows lose 1 and 6 rows
					// lose a full 3. The Any check stops early once the list is empty.
					var size = observable.Count % observable.Info.Names.Count;
					if (size == 0)
					{
						size = observable.Info.Names.Count;
					}
					for (int i = 0; i < size; i++)
						if (observable.Any())
							observable.RemoveAt(observable.Count - 1);
					break;
			}
		}

		/// <summary>
		/// Replaces param.Assigned with a new object[] of the current row values in grid order.
		/// This needs _param to have been set by ControlLoaded.
		/// </summary>
		private void ControlUnloaded(object sender, RoutedEventArgs e)
		{
			var param = _param;
			if (param == null)
			{
				return;
			}

			var observable = GrdParams.ItemsSource as ProgParams;
			if (observable == null)
			{
				return;
			}

			param.Assigned = observable.Select(p => p.Value).ToArray();
		}

		private void ControlLoaded(object sender, RoutedEventArgs e)
		{
			_param = DataContext as Param;
		}
	}

	internal class ProgrammableParamsEditorCellTemplateSelector : DataTemplateSelector
	{
		public DataTemplate BoolTemplate { get; set; }
		public DataTemplate TextTemplate { get; set; }
		public DataTemplate EnumTemplate { get; set; }
		
		/// <summary>
		/// Only bool values get BoolTemplate; doubles, other values and non-ProgParam items all
		/// fall back to TextTemplate.
		/// </summary>
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			var progParam = item as ProgParam;
			if (progParam == null)
			{
				return TextTemplate;
			}
			if (progParam.Value is double)
			{
				return TextTemplate;
			}
			if (progParam.Value is bool)
			{
				return BoolTemplate;
			}

			return TextTemplate;
		}
	}
}
