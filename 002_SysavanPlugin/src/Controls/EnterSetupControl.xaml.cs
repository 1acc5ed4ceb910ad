using System.Windows.Controls;
using PlugIn;

namespace SysavanPlugin.Controls
{
    /// <summary>
    /// Limits of a bushing voltage class: the limit row, the guarantee row and the growth-rate row
    /// (saved as three SetupTable rows).
    /// </summary>
    public partial class EnterSetupControl : UserControl
    {
        public EnterSetupControl()
        {
            InitializeComponent();
        }

        public SetupTable SelectedVoltageClass { get; set; }
        public SetupTable SelectedVoltageClassGuarantee { get; set; }
        public SetupTable SelectedVoltageClassAbsSpeed { get; set; }
    }
}
