/*
 * Panel listing the processes of the current chromatogram and showing the edit control for the
 * selected one. The list's selection change calls Refresh, which looks up the edit plugin for the
 * process and hosts its user control. The last valid selected index is kept so the same position
 * is reselected when the data context changes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Rennodex.Chromatogram.Manager;
using Rennodex.Chromatogram.Model;
using Rennodex.CommonEngine.Classes;

namespace Rennodex.CommonEngine.UserControls
{
	public partial class Processing : INotifyPropertyChanged
	{
		/// <summary>
		/// Last non-negative list index seen by Refresh, restored after the data context changes.
		/// </summary>
		private int _selectedPlugin;

		public Processing()
		{
			InitializeComponent();
		}

		public Processes Process
		{
			// Read through Common.Project on every access, so it follows whichever project is
			// current.
			get { return Common.Project.ChromatogramPackage.Chromatogram.Processes; }
		}

		private void UserControlDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			OnPropertyChanged("Process");
			// Raised first so the list rebinds to the new processes, then the remembered position
			// is reselected.
			lstBox.SelectedIndex = _selectedPlugin;
		}
		
		private void LstBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			Refresh();
		}

		public void Refresh()
		{
			Process process = lstBox.SelectedItem as Process;
			if (Common.IsNull(process))
			{
				cnt.Content = null;
				return;
			}
			// A negative index means no selection and must not overwrite the remembered position.
			if (lstBox.SelectedIndex >= 0)
			{
				_selectedPlugin = lstBox.SelectedIndex;
			}

			// When no edit plugin is returned for this process, the content is cleared.
			IEditPlugin plugin = PluginFactory.Edits[ process ];
			if (plugin == null)
			{
				cnt.Content = null;
				return;
			}

			cnt.Content = plugin.GetUserControl( Common.Project.PluginData, process.Extras);
		}

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Проверить аргументы или открытые методы", Justification = "Для внутреннего использования проверки не требуются.")]
		[Localizable(false)]
		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion

	}
}
