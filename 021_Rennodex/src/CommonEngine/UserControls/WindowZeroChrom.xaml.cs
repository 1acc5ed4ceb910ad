/*
 * Dialog window for choosing a chromatogram from a selector, exposing the first selected one as
 * SelectedChrom. It listens for changes to the selector's Chromatograms property and raises
 * SelectedChrom and HaveSelected so bindings update. The listener is removed when the window
 * closes. The OK and Cancel buttons set DialogResult.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Rennodex.CommonEngine.Classes;

namespace Rennodex.CommonEngine.UserControls
{
	/// <summary>
	/// Interaction logic for WindowZeroChrom.xaml
	/// </summary>
	public partial class WindowZeroChrom : System.ComponentModel.INotifyPropertyChanged
	{
		public WindowZeroChrom()
		{
			InitializeComponent();

			// Сообщаем о любом изменении колекции.
			var descriptor = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(
				Converter.Common.CommonControls.ChromatogramsSelector.ChromatogramsProperty, typeof(Converter.Common.CommonControls.ChromatogramsSelector));
			descriptor.AddValueChanged(chromSelector, ChromatogramsChanged);
			// Removes the handler when the window closes, so the property descriptor no longer
			// calls into this window.
			Closed += (s, e) => descriptor.RemoveValueChanged(chromSelector, ChromatogramsChanged);
		}

		private void ChromatogramsChanged(object sender, EventArgs e)
		{
			OnPropertyChanged("SelectedChrom");
			OnPropertyChanged("HaveSelected");
		}

		/// <summary>
		/// Passes the result of Common.Select straight back; onlyProject defaults to false.
		/// </summary>
		public bool Select(Analytic20ChromatogramInfo chromatogramInfo, bool onlyProject = false)
		{
			return Common.Select(chromSelector, chromatogramInfo, onlyProject);
		}

		public Converter.CommonTypes.ChromatogramBase SelectedChrom
		{
			// Only the first selected chromatogram counts; null when the selection is null or
			// empty.
			get { return Common.IsNull(chromSelector.Chromatograms) ? null : chromSelector.Chromatograms.FirstOrDefault(); }
		}

		//Путь к проекту.
		public string ProjectPath
		{
			get { return chromSelector.ProjectPath; }
		}

		public bool HaveSelected
		{
			get { return Common.IsNotNull(SelectedChrom); }
		}

		public string TypeOfProject
		{
			get { return null; }
		}

		private void ButtonOkClick(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult on a window opened with ShowDialog closes it and returns this
			// value to the caller.
			DialogResult = true;
		}

		private void ButtonCancelClick(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		#region INotifyPropertyChanged

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion
	}
}
