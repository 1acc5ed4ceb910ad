/*
 * Lists the chromatogram package files of one folder in a read-only grid and reports which ones
 * are chosen. Setting ProjectPath rebuilds ItemsSource through OnProjectPathChanged, with one
 * ChromatogramBase per file. Every selection change copies SelectedItems into Chromatograms as a
 * new list, whether the user or SelectChromatogramsByPath makes it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Rennodex.Converter.CommonTypes;

namespace Rennodex.Converter.Common.CommonControls
{
    /// <summary>
    /// The chromatograms of a project to choose from: the packages in the folder ProjectPath, one row each under the
    /// heading Title. Chromatograms is the chosen ones, set on every change of the selection.
    /// </summary>
    public class ChromatogramsSelector : DataGrid
    {
        private const string PackagePattern = "*.fhrx";

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(ChromatogramsSelector));

        public static readonly DependencyProperty ProjectPathProperty = DependencyProperty.Register(
            "ProjectPath", typeof(string), typeof(ChromatogramsSelector), new PropertyMetadata(null, OnProjectPathChanged));

        public static readonly DependencyProperty ChromatogramsProperty = DependencyProperty.Register(
            "Chromatograms", typeof(IEnumerable<ChromatogramBase>), typeof(ChromatogramsSelector));

        public ChromatogramsSelector()
        {
            AutoGenerateColumns = false;
            IsReadOnly = true;
            // An empty Binding binds each cell to the row's ChromatogramBase itself, and star
            // width lets the only column fill the grid.
            var column = new DataGridTextColumn { Binding = new Binding(), Width = new DataGridLength(1, DataGridLengthUnitType.Star) };
            // Columns sit outside the visual tree and inherit no DataContext, so the header binds
            // to Title with this control as its explicit source.
            BindingOperations.SetBinding(column, DataGridColumn.HeaderProperty, new Binding("Title") { Source = this });
            Columns.Add(column);
            // Each change assigns a fresh list, which is empty rather than null when nothing is
            // chosen. Until the first change, Chromatograms keeps its null default.
            SelectionChanged += (sender, e) => Chromatograms = SelectedItems.Cast<ChromatogramBase>().ToList();
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string ProjectPath
        {
            get { return (string)GetValue(ProjectPathProperty); }
            set { SetValue(ProjectPathProperty, value); }
        }

        public IEnumerable<ChromatogramBase> Chromatograms
        {
            get { return (IEnumerable<ChromatogramBase>)GetValue(ChromatogramsProperty); }
            set { SetValue(ChromatogramsProperty, value); }
        }

        /// <summary>Selects the project's chromatograms whose paths are given.</summary>
        public void SelectChromatogramsByPath(string[] paths)
        {
            // Clear and every Add each raise SelectionChanged, so Chromatograms is reassigned
            // several times. Paths that match no item are ignored, and matching uses exact,
            // case-sensitive string equality.
            SelectedItems.Clear();
            foreach (var chromatogram in Items.Cast<ChromatogramBase>().Where(c => paths.Contains(c.Path)))
            {
                SelectedItems.Add(chromatogram);
            }
        }

        private static void OnProjectPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null, empty or missing folder yields an empty list, not null. Otherwise the files
            // are sorted by full path, so "a.fhrx" is listed before "b.fhrx".
            var path = e.NewValue as string;
            ((ChromatogramsSelector)d).ItemsSource = string.IsNullOrEmpty(path) || !Directory.Exists(path)
                ? new List<ChromatogramBase>()
                : Directory.GetFiles(path, PackagePattern).OrderBy(f => f).Select(f => new ChromatogramBase(f)).ToList();
        }
    }
}
