/*
 * COM-visible contract for the chromatogram open and save dialogs. Results are read after a Show
 * call returns, because ChromatogramsManager clears them before opening the dialog and fills them
 * when it closes.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Rennodex.Converter.ChromatogramManager
{
    [Guid("77B425CC-2494-4794-9A4B-65EFEB9E6ED5")]
    [ComVisible(true)]
    public interface IChromatogramsManager
    {
        bool ShowOpenDailog(string initialChromatogramPath, string title = "", bool isSingleChromatogramNeeded = true, bool isMethodFilterEnabled = false, int projectTypeId = 3, string initialProjectPath = null, bool onlyThisProject = false);
        bool ShowOpenDailog(List<string> initialChromatogramsPath, string title = "", bool isSingleChromatogramNeeded = true, bool isMethodFilterEnabled = false, int projectTypeId = 3, string initialProjectPath=null, bool onlyThisProject = false);
        
        string ProjectPath { get; set; }
        string[] Chromatograms { get; }
        /// <summary>
        /// The first entry of Chromatograms, or null when that array is null or empty.
        /// </summary>
        string Chromatogram { get; }
        bool ShowSaveDialog(string initialChromatogramPath, string title = "", bool isMethod=false);
    }
}
