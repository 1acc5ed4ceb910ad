using System;
using System.Windows.Forms;

namespace Rennodex.NaturalGas.UI.Forms
{
    /// <summary>
    /// Message boxes of the calculations: a text, or an error with its details.
    /// </summary>
    public static class MessageShowDialog
    {
        public static void Show(IWin32Window owner, string caption, string text)
        {
            MessageBox.Show(owner, text, caption);
        }

        /// <summary>
        /// With an exception its message follows the text.
        /// </summary>
        public static void Show(IWin32Window owner, string caption, string text, Exception error)
        {
            MessageBox.Show(owner, error == null ? text : text + Environment.NewLine + error.Message, caption,
                MessageBoxButtons.OK, error == null ? MessageBoxIcon.Information : MessageBoxIcon.Error);
        }

        public static void Show(IWin32Window owner, string caption, Exception error)
        {
            MessageBox.Show(owner, error.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
