/*
 * Exposes the dialog's open, add, cancel and save commands, a settable external control and the
 * current selection, so a host can drive the dialog from its own UI.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Rennodex.Converter.CommonTypes;
using Control = System.Windows.Controls.Control;

namespace Rennodex.Converter.ChromatogramManager
{
    public interface IDialogManage
    {
        ICommand CommandOpen { get; }
        ICommand CommandAdd { get; }
        ICommand CommandCancel { get; }
        ICommand CommandSave { get; }

        Control ExternalControl { get; set; }
        IEnumerable<ChromatogramBase> SelectedChromatograms { get; }
    }
}
