/*
 * Lists every injection of the project with checkboxes and pre-ticks those whose identifier
 * appears in the value string; SelectedInjections reads the ticked ones back in list order.
 * Closing with OK is refused until the ticked count lies between minimum and maximum, both
 * inclusive; other closes pass through unchecked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Rennodex.Auxiliary.Text;
using Rennodex.IO.ProjectAccess;

namespace Rennodex.NaturalGas.UI.Forms
{
    /// <summary>
    /// Picks between minimum and maximum chromatograms of the project; the ones in value
    /// (identifiers separated by ';') start checked.
    /// </summary>
    public class InjectionSelectDialog : Form
    {
        private readonly CheckedListBox list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private readonly InjectionList injections;
        private readonly int minimum, maximum;

        public List<Injection> SelectedInjections
        {
            get { return list.CheckedIndices.Cast<int>().Select(i => injections[i]).ToList(); }
        }

        public InjectionSelectDialog(IProjectProvider provider, string value, int minimum, int maximum, int hint)
        {
            this.minimum = minimum;
            this.maximum = maximum;
            // hint only picks the singular or plural caption; it sets no limit.
            Text = hint == 1 ? "Выбор хроматограммы" : "Выбор хроматограмм";
            injections = provider.GetInjections();
            var selected = Strings.ToElements(value, ";");
            foreach (Injection injection in injections)
                list.Items.Add(string.Format("{0} №{1}", injection.InjectionTime, injection), selected.Contains(injection.Identifier));
            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(list);
            Controls.Add(ok);
            AcceptButton = ok;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            int count = list.CheckedIndices.Count;
            // E.g. with minimum 1 and maximum 2, ticking three leaves the form open with a
            // message. Cancelling or closing the window skips the check because DialogResult is
            // not OK.
            if (DialogResult == DialogResult.OK && (count < minimum || count > maximum))
            {
                MessageBox.Show(this, string.Format("Выберите от {0} до {1} хроматограмм.", minimum, maximum));
                e.Cancel = true;
            }
            base.OnFormClosing(e);
        }
    }
}
