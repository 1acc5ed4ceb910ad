using System.Windows.Controls;
using Rennodex.Chromatogram.FormulaCalculator.Process;

namespace Rennodex.Chromatogram.FormulaCalculator.Process.UI
{
    /// <summary>Settings editor of the formula calculator process (its layout is not in the repository).</summary>
    public class ProcessEdit : UserControl
    {
        public Settings Settings { get; set; }
    }
}
