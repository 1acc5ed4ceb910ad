/*
 * Contract for a view page that lists a project's chromatograms, tracks the current chromatogram
 * and selected project, and reports selection changes and open requests through events.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Rennodex.Analytic31.CommonClasses
{
    public interface IAnalytic31ProjectViewer : IAnalytic31ViewControl
    {
        /// <summary>
        /// Is active page
        /// </summary>
        bool Active { get; set; }

        List<IChromatogramInfo> SelectedItems { get; }
        
        ProjectViewerTemplate ProjectViewerTemplate { get; set; }

        /// <summary>
        /// Current chromatogram
        /// </summary>
        string CurrentChromatogram { get; set; }

        /// <summary>
        /// Current selected project name
        /// </summary>
        string SelectedProject { get; set; }

        void SelectChromatograms(IEnumerable<string> chromatograms);
        /// <summary>
        /// Maps a chromatogram entry to its file name.
        /// </summary>
        string GetFileName(IChromatogramInfo info);

        event Action<object> SelectedItemsChanged;
        event Action NeedOpen;
        /// <summary>
        /// Exposes the WPF grid control that backs the list.
        /// </summary>
        DataGrid GetDataGrid();

    }
}
