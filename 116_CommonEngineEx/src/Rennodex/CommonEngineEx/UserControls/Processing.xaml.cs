/*
 * Lists the processes held in Common.Processes and shows an editor for the selected one in the
 * content host. The editor is the control that the matching PluginFactory.Edits entry builds from
 * Common.PluginData and that process's Extras. Each selection change calls Refresh. Refresh
 * empties the host when nothing is selected or when no editor exists for the process.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Rennodex.Chromatogram.Manager;
using CommonEngineEx.Classes;

namespace Rennodex.CommonEngineEx.UserControls
{
	/// <summary>
	/// Interaction logic for Processing.xaml
	/// </summary>
	public partial class Processing : INotifyPropertyChanged
	{
	    public Rennodex.Chromatogram.Model.Processes Process
	    {
	        get
	        {
	            return Common.Processes;
	        }
	    }


	    public Processing()
		{
			InitializeComponent();
		}

		private void LstBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            Refresh();
		}

	    public void Refresh()
	    {
            // Получение текущего процесса
            var curProc = lstBox.SelectedItem as Rennodex.Chromatogram.Model.Process;
            if (ExtensionMethod.IsNull(curProc)) { cnt.Content = null; return; }

            // Получение окна свойств верхнего блока
            var prop = PluginFactory.Edits[curProc];
            if (prop == null) { cnt.Content = null; return; }

            var pd = Common.PluginData;

            // отображение элементов GUI для процесса
            cnt.Content = prop.GetUserControl(pd, curProc.Extras);
	        
	    }
		
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (lstBox.Items.Count > 0)
			{
				// A default first item is chosen on load only when the list has items and nothing
				// is selected yet, so an existing selection is kept.
				if (lstBox.SelectedIndex < 0)
				{
					lstBox.SelectedIndex = 0;
				}
			}
		}
	}
}
