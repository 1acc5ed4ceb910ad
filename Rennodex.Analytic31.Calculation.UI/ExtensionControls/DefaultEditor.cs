using System.Windows.Controls;
using Rennodex.Analytic31.CommonClasses;

namespace Rennodex.Analytic31.Calculation.UI.ExtensionControls
{
    /// <summary>The editor of the settings every calculation extension has, for the view it is shown in.</summary>
    public class DefaultEditor : UserControl
    {
        public IAnalytic31View View { get; set; }
    }
}
