/*
 * Lets the user open a SQLite database and pick one of its analyses by walking station, place and
 * transformer in turn. The chain is driven by selection events. Choosing the file fills
 * StationsSource from Connection. Each ComboBox change empties the next level down and refills it
 * from the selected item, ending with Analyses sorted by date. Grid cell selection keeps
 * CheckedAnalyseList in step, and the toggle button sets IsChecked on that list alone. AllSelected
 * sets IsChecked on every loaded analyse. Every collection setter raises PropertyChanged so
 * bindings pick up the replacement collection.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using PlugIn;
using PlugIn.Connections;
using SysavanPlugin.Helpers;

namespace SysavanPlugin.Controls
{
    /// <summary>
    /// Логика взаимодействия для ImportAnalyseControl.xaml
    /// </summary>
    public partial class ImportAnalyseControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Opened on the file chosen in SelectDatabase_OnClick. The station list and the analyses
        /// per transformer are read through it, so it must be open before a transformer is
        /// selected.
        /// </summary>
        public EnergyConnection Connection = new EnergyConnection();

        private ObservableCollection<TransformerStation> _stationsSource;
        private ObservableCollection<TransformerPlace> _placesSource;
        private ObservableCollection<TransformerTree> _transformersSource;
        private ObservableCollection<Analyse> _analyses;
        /// <summary>
        /// Holds the rows selected in the grid, not the rows whose IsChecked is set. It is filled
        /// only by DataGrid_OnSelectedCellsChanged.
        /// </summary>
        private ObservableCollection<Analyse> _checkedAnalyseList;
        private string _importSourcePath;
        private bool _allSelected;

        public ImportAnalyseControl()
        {
            InitializeComponent();
            _stationsSource = new ObservableCollection<TransformerStation>();
            _placesSource = new ObservableCollection<TransformerPlace>();
            _transformersSource = new ObservableCollection<TransformerTree>();
            _analyses = new ObservableCollection<Analyse>();
            _checkedAnalyseList = new ObservableCollection<Analyse>();
        }
        public string ImportSourcePath
        {
            get => _importSourcePath;
            set
            {
                _importSourcePath = value;
                OnPropertyChanged("ImportSourcePath");
            }
        }
        public ObservableCollection<TransformerStation> StationsSource
        {
            get => _stationsSource;
            set
            {
                _stationsSource = value;
                OnPropertyChanged("StationsSource");
            }
        }

        public ObservableCollection<TransformerPlace> PlacesSource
        {
            get => _placesSource;
            set
            {
                _placesSource = value;
                OnPropertyChanged("PlacesSource");
            }
        }

        public ObservableCollection<TransformerTree> TransformersSource
        {
            get => _transformersSource;
            set
            {
                _transformersSource = value;
                OnPropertyChanged("TransformersSource");
            }
        }

        public ObservableCollection<Analyse> Analyses
        {
            get { return _analyses; }
            set
            {
                _analyses = value;
                OnPropertyChanged("Analyses");
            }
        }

        /// <summary>
        /// Raises no PropertyChanged. It only affects analyses loaded at the moment it is set, and
        /// a later transformer selection loads analyses that keep their own IsChecked state.
        /// </summary>
        public bool AllSelected
        {
            get => _allSelected;
            set
            {
                _allSelected = value;
                // ToList takes a snapshot so that ForEach can be used on the ObservableCollection.
                Analyses.ToList().ForEach(x => x.IsChecked = value);
            }
        }

        public ObservableCollection<Analyse> CheckedAnalyseList
        {
            get => _checkedAnalyseList;
            set
            {
                _checkedAnalyseList = value;
                OnPropertyChanged("CheckedAnalyseList");
            }
        }

        private void SelectDatabase_OnClick(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = "SQLite Database (*.db)|*.db",
                RestoreDirectory = true
            };
            // ShowDialog returns a nullable bool, and only true means a file was chosen. On cancel
            // the path and the station list are left as they were.
            if (openFileDialog.ShowDialog() == true)
            {
                ImportSourcePath = openFileDialog.FileName;
                if (System.IO.File.Exists(ImportSourcePath))
                {
                    // If Open fails, the path is still shown but StationsSource keeps the stations
                    // from the previously opened file.
                    if (Connection.Open(ImportSourcePath, false))
                    {
                        StationsSource = new ObservableCollection<TransformerStation>(Connection.GetStationsForMoving());
                    }
                }

            }
        }
        private void StationSource_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItem = (TransformerStation)((ComboBox)sender).SelectedItem;
            if (PlacesSource != null)
            {
                // The old collection is emptied before the null check, so deselecting a station
                // leaves the places list empty rather than stale.
                PlacesSource.Clear();
            }
            if (selectedItem == null)
            {
                return;
            }

            // A new collection is assigned instead of refilling the old one, and the setter
            // notifies the binding of the swap.
            PlacesSource = new ObservableCollection<TransformerPlace>(selectedItem.Places);
        }

        private void PlaceSource_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItem = (TransformerPlace)((ComboBox)sender).SelectedItem;

            if (TransformersSource != null)
            {
                // Same pattern as the place level: the old transformers are cleared first, so a
                // null selection leaves the list empty.
                TransformersSource.Clear();
            }
            if (selectedItem == null)
            {
                return;
            }

            TransformersSource = new ObservableCollection<TransformerTree>(selectedItem.Transformers);
        }



        private void TransformerSource_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            var selectedItem = (TransformerTree)((ComboBox)sender).SelectedItem;
            if (Analyses != null)
            {
                Analyses.Clear();
            }
            if (selectedItem == null)
            {
                return;
            }
            // ToArray is needed because Array.Sort reorders in place, here by
            // AnalyseComparerByDate.
            var analyseArray = Connection.GetAnalysesByTransformerId(selectedItem.TransformerKey).ToArray();
            Array.Sort(analyseArray, new AnalyseComparerByDate());
            Analyses = new ObservableCollection<Analyse>(analyseArray);
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            // The event is read once so the null check and the call use the same delegate.
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion INotifyPropertyChanged

        private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {
            // Only grid-selected analyses are checked, not every loaded one.
            foreach (var itemSource in CheckedAnalyseList)
            {
                itemSource.IsChecked = true;
            }
        }
        private void ToggleButton_OnUnchecked(object sender, RoutedEventArgs e)
        {
            foreach (var itemSource in CheckedAnalyseList)
            {
                itemSource.IsChecked = false;
            }
        }


        /// <summary>
        /// One entry is added per selected cell. A row with three selected cells therefore appears
        /// three times in CheckedAnalyseList, and each deselected cell removes one occurrence.
        /// </summary>
        private void DataGrid_OnSelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            foreach (var cellInfo in e.AddedCells)
            {
                var checkedAnalyse = cellInfo.Item as Analyse;
                CheckedAnalyseList.Add(checkedAnalyse);
            }
            foreach (var cellInfo in e.RemovedCells)
            {
                var checkedAnalyse = cellInfo.Item as Analyse;
                CheckedAnalyseList.Remove(checkedAnalyse);
            }
        }
    }
}
