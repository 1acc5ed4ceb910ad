using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

namespace SysavanPlugin.Controls
{
    /// <summary>
    /// Picks a chromatogram file of a project folder; a double click opens it at once through
    /// OpenChromatogram(project, file, isManual false).
    /// </summary>
    public partial class ChromatogramSelector : UserControl, INotifyPropertyChanged
    {
        private string _projectPath;
        private string _selectedChromatogram;

        public ChromatogramSelector()
        {
            Chromatograms = new ObservableCollection<string>();
            InitializeComponent();
        }

        public event Action<string, string, bool> OpenChromatogram;

        public ObservableCollection<string> Chromatograms { get; private set; }

        public string ProjectPath
        {
            get { return _projectPath; }
            set
            {
                _projectPath = value;
                Chromatograms.Clear();
                if (!string.IsNullOrEmpty(value) && Directory.Exists(value))
                    foreach (var file in Directory.GetFiles(value))
                        Chromatograms.Add(file);
                OnPropertyChanged("ProjectPath");
            }
        }

        public string SelectedChromatogram
        {
            get { return _selectedChromatogram; }
            set
            {
                _selectedChromatogram = value;
                OnPropertyChanged("SelectedChromatogram");
            }
        }

        private void SelectProject_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            var context = (ChromatogramSelector)DataContext;
            var dialog = new OpenFileDialog();
            if (dialog.ShowDialog() == true)
                context.ProjectPath = Path.GetDirectoryName(dialog.FileName);
        }

        private void Chromatogram_OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var context = (ChromatogramSelector)DataContext;
            if (context.SelectedChromatogram != null && context.OpenChromatogram != null)
                context.OpenChromatogram(context.ProjectPath, context.SelectedChromatogram, false);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
