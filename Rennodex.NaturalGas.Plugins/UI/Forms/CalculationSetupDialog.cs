/*
 * Pairs a checked list of the project's injections, narrowed by the description's filter, with a
 * property grid over a presenter built around a new options object. Both objects are made by
 * reflection, so OptionsType needs a constructor taking the setup data and PresenterType needs one
 * taking the options and the setup data. Closing with OK requires at least one ticked injection
 * and then stores the setup result; any other close leaves it untouched.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Calculations;
using Rennodex.NaturalGas.IO;

namespace Rennodex.NaturalGas.UI.Forms
{
    /// <summary>
    /// Interactive setup of a calculation: the injections it runs on and its settings (edited
    /// through the description's presenter); OK leaves the setup result in the setup data.
    /// </summary>
    public class CalculationSetupDialog : Form
    {
        private readonly CalculationSetupData csdata;
        private readonly CalculationDescription description;
        private readonly InjectionList injections;
        private readonly object options;
        private readonly CheckedListBox list = new CheckedListBox { Dock = DockStyle.Left, Width = 300, CheckOnClick = true };

        public CalculationSetupDialog(CalculationSetupData csdata, CalculationDescription description)
        {
            this.csdata = csdata;
            this.description = description;
            Text = description.Name;
            Width = 800;
            Height = 500;
            injections = csdata.ProjectAccessManager.Provider.GetInjections();
            // From here on, list indices refer to this filtered list, which is how the ticked
            // indices map back on close.
            if (description.Filter != null) injections = injections.Select(description.Filter);
            foreach (Injection injection in injections)
                list.Items.Add(string.Format("{0} №{1}", injection.InjectionTime, injection));
            options = Activator.CreateInstance(description.OptionsType, csdata);
            var grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = Activator.CreateInstance(description.PresenterType, options, csdata) };
            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(grid);
            Controls.Add(list);
            Controls.Add(ok);
            AcceptButton = ok;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                var used = new InjectionList(list.CheckedIndices.Cast<int>().Select(i => injections[i]));
                if (used.Count == 0)
                {
                    MessageBox.Show(this, "Не выбраны хроматограммы.");
                    e.Cancel = true;
                }
                else
                {
                    // InjectionsFull is read again from the provider unfiltered, while
                    // InjectionsUsed comes from the filtered list. The report paths use no
                    // template, so they sit beside the project as Report_ plus the time, or in the
                    // temp folder when there is no project path.
                    csdata.SetupResult = new CalculationData
                    {
                        InjectionsFull = csdata.ProjectAccessManager.Provider.GetInjections(),
                        InjectionsUsed = used,
                        Options = options,
                        ReportPathWeb = ReportPathBuilder.BuildPathWeb(csdata, null),
                        ReportPathXml = ReportPathBuilder.BuildPathXml(csdata, null),
                    };
                }
            }
            base.OnFormClosing(e);
        }
    }
}
