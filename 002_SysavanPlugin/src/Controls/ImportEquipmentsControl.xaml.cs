/*
 * Copies stations' places and transformers from another SQLite database into the current one by
 * drag and drop. Opening a file reads its stations, places and transformers through
 * ExternalConnection into a TreeNode tree at TreeItemsSource. Dragging a node sends the node
 * itself with the drag data. DragOver lets a place be dropped onto a station and a transformer
 * onto a place. Drop reads the dragged records and their analyses from ExternalConnection. It
 * gives them new keys, each one greater than the current maximum, and inserts them through
 * CurrentConnection. It also adds a node to the target tree so the import shows at once.
 * CurrentConnection must be set by the host before any drop.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SysavanPlugin.Helpers;
using SysavanPlugin.Properties;
using Microsoft.Win32;
using PlugIn;
using PlugIn.Connections;
using PlugIn.Helpers;
using TreeNode = PlugIn.Helpers.TreeNode;

namespace SysavanPlugin.Controls
{
    /// <summary>
    /// Логика взаимодействия для ImportEquipmentsControl.xaml
    /// </summary>
    public partial class ImportEquipmentsControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Target of every insert in TreeView_Drop. It is not created here, so a drop before the
        /// host assigns it throws.
        /// </summary>
        public EnergyConnection CurrentConnection { get; set; }
        /// <summary>
        /// Reopened on each file chosen in SelectDatabase_OnClick. Drops read from whichever file
        /// was opened last.
        /// </summary>
        public EnergyConnection ExternalConnection = new EnergyConnection();

        private ObservableCollection<TreeNode> _treeItemsConsumer;
        private ObservableCollection<TreeNode> _treeItemsSource;
        private string _importSourcePath;
        private bool _isCopyAnalyzes;

        public ImportEquipmentsControl()
        {
            InitializeComponent();
            _treeItemsConsumer = new ObservableCollection<TreeNode>();
            _treeItemsSource = new ObservableCollection<TreeNode>();
            ImportedPlaces = new List<Place>();
            ImportedTransformers = new List<Transformer>();
            ImportedAnalyses = new List<Analyse>();
        }

        public ObservableCollection<TreeNode> TreeItemsConsumer
        {
            get => _treeItemsConsumer;
            set
            {
                _treeItemsConsumer = value;
                OnPropertyChanged("TreeItemsConsumer");
            }
        }

        public ObservableCollection<TreeNode> TreeItemsSource
        {
            get => _treeItemsSource;
            set
            {
                _treeItemsSource = value;
                OnPropertyChanged("TreeItemsSource");
            }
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

        public bool IsCopyAnalyzes
        {
            get => _isCopyAnalyzes;
            set
            {
                _isCopyAnalyzes = value;
                OnPropertyChanged("IsCopyAnalyzes");
            }
        }

        /// <summary>
        /// Scratch lists reset inside each drop. They carry only the records of the current drop to
        /// the insert calls.
        /// </summary>
        public List<Transformer> ImportedTransformers { get; set; }
        public List<Place> ImportedPlaces { get; set; }

        public List<Analyse> ImportedAnalyses { get; set; }

        /// <summary>
        /// Key of the transformer written by the most recent transformer-level drop. Place-level
        /// drops do not update it.
        /// </summary>
        public int LastTransformer { get; set; }

        private void SelectDatabase_OnClick(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = "SQLite Database (*.db)|*.db",
                RestoreDirectory = true
            };
            if (openFileDialog.ShowDialog() == true)
            {
                // The wait cursor covers the whole tree build, which runs one query per station
                // and one per place.
                Mouse.OverrideCursor = Cursors.Wait;
                try
                {
                    ImportSourcePath = openFileDialog.FileName;
                    if (File.Exists(ImportSourcePath))
                    {
                        // Cleared before the open attempt, so a file that fails to open leaves the
                        // source tree empty.
                        TreeItemsSource.Clear();
                        if (ExternalConnection.Open(ImportSourcePath, false))
                        {
                            // Each opened file replaces the root in TreeItemsSource, since drops read
                            // from the latest opened file. Tree levels are 0 root, 1 station, 2 place and 3
                            // transformer; DragOver and Drop rely on these numbers.
                            var mainTreeNode = new TreeNode(null)
                            {
                                Name = SysavanPlugin.Properties.Resources.EnergyViewModel_GetBase_База_создана +
                                       GetCreationDateDb(openFileDialog.FileName),
                                Level = 0,
                                IsExpanded = true,
                                Color = "Black",
                                IsBoldFont = true
                            };
                            // Stations are sorted by name with the default culture-aware string
                            // comparison.
                            var listOfStations = new List<Station>(ExternalConnection.GetStations(GetQueryForFiltering.GetStationsQuery(SysavanPlugin.Properties.Resources.All, 0, "")));
                            foreach (var station in listOfStations.OrderBy(s => s.StationName))
                            {
                                var childStationNode = new TreeNode(mainTreeNode)
                                {
                                    Name = station.StationName,
                                    TKey = station.StationKey,
                                    Level = mainTreeNode.Level + 1,
                                    Color = "Black"
                                };
                                // Places are queried per station by station name, so the tree
                                // holds only places that the query links to that station.
                                var listOfPlaces = new List<Place>(ExternalConnection.GetPlaces(GetQueryForFiltering.GetPlacesQuery(SysavanPlugin.Properties.Resources.All, station.StationName, 0, "")));
                                foreach (var place in listOfPlaces.OrderBy(p => p.PlaceName))
                                {
                                    var childPlaceNode = new TreeNode(childStationNode)
                                    {
                                        Name = place.PlaceName,
                                        TKey = place.PlaceKey,
                                        Level = childStationNode.Level + 1,
                                        Color = "Black",
                                        IsExpanded = false
                                    };
                                    // Each tuple is name, colour string and key, read from the
                                    // three passed TransformerPassportTable columns in that order.
                                    var transformersList = new List<Tuple<string, string, int>>(ExternalConnection.GetTransformersAndColor(GetQueryForFiltering.GetEquipmentsQuery(SysavanPlugin.Properties.Resources.All, station.StationName, place.PlaceName, 0, ""), "TransformerPassportTable.TransformerName", "TransformerPassportTable.FrequentlyControlled", "TransformerPassportTable.TransformerKey"));
                                    // Ordinal sorting compares character codes, so "T10" comes
                                    // before "T2" and capitals come before lowercase letters.
                                    transformersList.Sort((a, b) => String.Compare(a.Item1, b.Item1, StringComparison.Ordinal));
                                    foreach (var transformer in transformersList)
                                    {
                                        var childTransformerNode = new TreeNode(childPlaceNode)
                                        {
                                            Name = transformer.Item1,
                                            Level = childPlaceNode.Level + 1,
                                            Color = transformer.Item2,
                                            TKey = transformer.Item3,
                                            IsExpanded = false
                                        };
                                        childPlaceNode.Children.Add(childTransformerNode);
                                    }

                                    childStationNode.Children.Add(childPlaceNode);
                                }

                                mainTreeNode.Children.Add(childStationNode);
                            }

                            TreeItemsSource.Add(mainTreeNode);
                        }
                    }
                }
                finally
                {
                    // Restored even when reading the file throws, so the wait cursor does not stay
                    // over the whole application.
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
            }
        }

        /// <summary>
        /// Returns the file's creation date as a short date in the current culture, or an empty
        /// string if the file is absent. The root label appends it to a resource text.
        /// </summary>
        private string GetCreationDateDb(string filePath)
        {
            var creationDate = string.Empty;
            FileInfo finfo = new FileInfo(filePath);
            if (finfo.Exists)
            {
                creationDate = finfo.CreationTime.ToShortDateString();
            }

            return creationDate;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion INotifyPropertyChanged

        /// <summary>
        /// Starts a drag only while the left button is held over a selected node. DoDragDrop blocks
        /// until the drop or cancel finishes.
        /// </summary>
        private void TreeView_MouseMove(object sender, MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.LeftButton == MouseButtonState.Pressed
                && TreeViewSource.SelectedItem != null)
            {
                var dragData = new DataObject();
                // The string entry is the marker that DragOver and Drop test for. The node itself
                // travels under the custom "TreeNode" format.
                dragData.SetData(DataFormats.StringFormat, ((TreeNode)TreeViewSource.SelectedItem).Name);
                dragData.SetData("TreeNode", ((TreeNode)TreeViewSource.SelectedItem));
                DragDrop.DoDragDrop(this, dragData, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Shows a cross while a move is allowed and hides the cursor otherwise. Handled stops the
        /// default drag cursors from replacing it.
        /// </summary>
        private void TreeView_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            base.OnGiveFeedback(e);

            if (e.Effects.HasFlag(DragDropEffects.Move))
            {
                Mouse.SetCursor(Cursors.Cross);
            }
            else
            {
                Mouse.SetCursor(Cursors.None);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Acts on the dragged node's level. Level 3 imports one transformer with its analyses
        /// under the target place. Level 2 creates a new place and imports every transformer of the
        /// dragged place under the target station. Any other level only clears
        /// ImportedTransformers. The node is added to the target tree before the database writes,
        /// so a failing write still leaves it shown.
        /// </summary>
        private void TreeView_Drop(object sender, DragEventArgs e)
        {
            base.OnDrop(e);

            if (e.Data.GetDataPresent(DataFormats.StringFormat))
            {
                e.Effects = DragDropEffects.Move;

                // The handler sits on target TreeViewItems, whose Header is the bound TreeNode.
                var source = (TreeNode)((TreeViewItem)sender).Header;
                var item = (TreeNode)e.Data.GetData("TreeNode");
                var temp = new TreeNode(item, true);

                if (source != null && item != null)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    try
                    {
                        ImportedTransformers.Clear();
                        if (item.Level == 3)
                        {
                            ImportedAnalyses.Clear();
                            source.Children.Add(temp);
                            // Here findStationId is the dragged transformer's key and is passed to
                            // LastSelectedTransformer. findPlaceId is the target place key.
                            // findTransformerId is the target's parent station key, which is
                            // written into Station below.
                            var findStationId = item.TKey;
                            var findPlaceId = source.TKey;
                            var findTransformerId = source.Parent.TKey;
                            var importedTransformer = ExternalConnection.LastSelectedTransformer(findStationId);
                            var analyses = ExternalConnection.GetAllAnalyses(importedTransformer);
                            // Analysis keys run on from the current maximum. If that maximum is
                            // 100 and three analyses are read, they get 101, 102 and 103.
                            var AnalyseId = CurrentConnection.GetLastId("AnalysPassportTable", "AnalysPassportTableKey") + 1;
                            foreach (var analyse in analyses)
                            {
                                analyse.Key = AnalyseId;
                                ImportedAnalyses.Add(analyse);
                                AnalyseId++;
                            }
                            // A maximum of 41 gives the new transformer key 42. The analyses are
                            // inserted under this key only after the transformer itself is
                            // inserted.
                            var transformerId =
                                CurrentConnection.GetLastId("TransformerPassportTable", "TransformerKey") + 1;
                            importedTransformer.Key = transformerId;
                            importedTransformer.Station = findTransformerId.ToString();
                            importedTransformer.Place = findPlaceId.ToString();
                            ImportedTransformers.Add(importedTransformer);
                            CurrentConnection.AddTransformerFromExternalDb(ImportedTransformers);
                            CurrentConnection.InsertAnalyseToBase(ImportedAnalyses, transformerId);
                            LastTransformer = transformerId;
                        }
                        else if (item.Level == 2)
                        {
                            source.Children.Add(temp);
                            // Here findStationId is the target station key, and findPlaceId is the
                            // dragged place key used to read the place row.
                            var findStationId = source.TKey;
                            var findPlaceId = item.TKey;
                            var findTransformerId = item.Parent.TKey;
                            // First throws if no row matches the dragged place key.
                            var importedPlace =
                                ExternalConnection.GetPlaces(
                                    "SELECT DISTINCT TransformerPlace.TransformerPlaceKey, TransformerPlace.TransformerPlace FROM TransformerStation INNER JOIN (TransformerPlace INNER JOIN TransformerPassportTable ON TransformerPlace.TransformerPlaceKey = TransformerPassportTable.TransformerPlaceKey) ON TransformerStation.TransformerStationKey = TransformerPassportTable.TransformerStationKey WHERE TransformerPlace.TransformerPlaceKey=" +
                                    findPlaceId);
                            var placeId =
                                CurrentConnection.GetLastId("TransformerPlace",
                                    "TransformerPlaceKey") + 1;
                            // The shown node gets the new place key and the target as parent, so a
                            // later transformer drop onto it writes the new key.
                            temp.TKey = placeId;
                            temp.Parent = source;
                            var executeQuery =
                                "INSERT INTO TransformerPlace(TransformerPlaceKey, TransformerPlace) VALUES ('" +
                                placeId + "','" + (importedPlace.First().PlaceName ?? string.Empty).Replace("'", "''") + "');";
                            CurrentConnection.NonExecuteQuery(executeQuery);
                            var transformerId =
                                CurrentConnection.GetLastId("TransformerPassportTable",
                                    "TransformerKey") + 1;
                            var importedTransofrmer = ExternalConnection.GetTransformersByPlaceId(findPlaceId);
                            var AnalyseId = CurrentConnection.GetLastId("AnalysPassportTable", "AnalysPassportTableKey") + 1;
                            // Transformers get consecutive keys from transformerId, and AnalyseId
                            // keeps counting across transformers. For example, two transformers
                            // get keys 42 and 43; two analyses of the first get 101–102 and three
                            // of the second get 103–105.
                            foreach (var transformer in importedTransofrmer)
                            {
                                // Reset for each transformer so each insert call receives only
                                // that transformer's analyses.
                                ImportedAnalyses.Clear();
                                var analyses = ExternalConnection.GetAllAnalyses(transformer);
                                transformer.Key = transformerId;
                                transformer.Station = findStationId.ToString();
                                transformer.Place = placeId.ToString();
                                CurrentConnection.AddTransformerFromExternalDb(new List<Transformer>(){transformer});
                                foreach (var analyse in analyses)
                                {
                                    analyse.Key = AnalyseId;
                                    ImportedAnalyses.Add(analyse);
                                    AnalyseId++;
                                }
                                CurrentConnection.InsertAnalyseToBase(ImportedAnalyses, transformerId);
                                transformerId++;
                            }

                        }
                    }
                    finally
                    {
                        // Restored even when a database call throws, so the wait cursor does not
                        // stay over the whole application.
                        Mouse.OverrideCursor = Cursors.Arrow;
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Only place-onto-station and transformer-onto-place drops show a Move effect. Other pairs
        /// get None, and data without the string marker keeps the default effect.
        /// </summary>
        private void TreeView_DragOver(object sender, DragEventArgs e)
        {
            base.OnDragOver(e);
            if (e.Data.GetDataPresent(DataFormats.StringFormat))
            {
                var source = (TreeNode)((TreeViewItem)sender).Header;
                var item = (TreeNode)e.Data.GetData("TreeNode");
                if (source != null && item != null)
                {
                    if ((item.Level == 2 && source.Level == 1)
                        ||
                        (item.Level == 3 && source.Level == 2))
                    {
                        e.Effects = DragDropEffects.Move;
                    }
                    else
                    {
                        e.Effects = DragDropEffects.None;
                    }
                }
            }
            e.Handled = true;
        }
    }
}
