// Stand-in for AboutDialog of the Analytic3 user controls: the product's licence check and about
// box. The licence store it checks is not available, so Check refuses every product; Show lists
// the about information in a message box. BrowserPath and RunBrowser name and start the data
// system's help browser, which is not installed here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;

namespace Rennodex.Analytic3.UserControls
{
    public static class AboutDialog
    {
        /// <summary>
        /// Licence check of a product (and of further products it may run as), with the window the
        /// licence prompt belongs to. No licence is present, so the answer is always false and the
        /// callers stop (e.g. exit code 2).
        /// </summary>
        public static bool Check(string project, IEnumerable<string> projects = null, Window owner = null)
        {
            return false;
        }

        /// <summary>Licence check asked for by a plugin, the product given as an object; refuses as the check above.</summary>
        public static bool Check(object project)
        {
            return Check(project as string);
        }

        /// <summary>The help browser of the installed data system (in the shared Rennodex data folder).</summary>
        public static string BrowserPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Rennodex", "Browser", "Browser.exe"); }
        }

        /// <summary>Opens the help page (e.g. "/Calculation_DHA") in the help browser.</summary>
        public static void RunBrowser(string page)
        {
            System.Diagnostics.Process.Start(BrowserPath, page);
        }

        /// <summary>
        /// Shows the product, its licence state and the extra lines of <paramref name="info"/>.
        /// </summary>
        public static void Show(string project, IEnumerable<string> projects = null, AdvancedAboutInfo info = null)
        {
            var text = new StringBuilder();
            text.AppendLine(info != null && !string.IsNullOrEmpty(info.Product) ? info.Product : project);
            if (info != null)
                foreach (var item in info.AdvancedItems)
                    text.AppendLine(item.Name + ": " + item.Value);
            text.AppendLine("Лицензия не найдена.");
            MessageBox.Show(text.ToString());
        }
    }

    /// <summary>
    /// Product name and extra name/value lines for the about box.
    /// </summary>
    public class AdvancedAboutInfo
    {
        public AdvancedAboutInfo()
        {
            AdvancedItems = new List<AdvancedItem>();
        }

        public string Product { get; set; }
        public List<AdvancedItem> AdvancedItems { get; private set; }
    }

    public class AdvancedItem
    {
        public AdvancedItem(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }
    }
}
