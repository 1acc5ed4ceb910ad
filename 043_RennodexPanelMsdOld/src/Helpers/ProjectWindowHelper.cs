using System.Globalization;
using System.Linq;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.MsdOld
{
    /// <summary>
    /// The dialogs the MSD settings ask the panel for: a project file, and values to edit.
    /// </summary>
    internal static class ProjectWindowHelper
    {
        public static string ShowProjectDialog()
        {
            return FileNameHelper.GetOpenFileName("", "Project");
        }

        /// <summary>
        /// The values as the user left them; null when the dialog was cancelled.
        /// </summary>
        public static double[] EditParams(double[] values)
        {
            var result = values.ToArray();
            var items = result.Select((value, i) => new EditableItem<string>(
                "#" + (i + 1) + ":",
                () => result[i].ToString(CultureInfo.InvariantCulture),
                s => result[i] = double.Parse(s, CultureInfo.InvariantCulture))).ToArray();
            return MessageHelper.Edit("Parameters", items) ? result : null;
        }
    }
}
