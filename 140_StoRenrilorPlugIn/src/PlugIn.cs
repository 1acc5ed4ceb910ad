/*
 * Wraps the STO 34.01-23-003-2019 calculation as a host plug-in whose work is done by its
 * StoRenrilorControl. Run hands the host's Settings to the control, starts it, and copies its
 * rows, gas attitudes and conclusion into ReturnData. The control is built with this plug-in, and
 * OnConclusionData passes a conclusion on to the host through ConclusionFromPlugin.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using PlugIn;

namespace StoRenrilorPlugIn
{
    /// <summary>
    /// Plug-in of the STO 34.01-23-003-2019 calculation: runs the calculation control on the host's
    /// settings and hands back its rows, ratios and conclusion.
    /// </summary>
    public class PlugIn : IPlugin
    {
        private IPluginHost _host;
        private readonly StoRenrilorControl _control;

        public PlugIn()
        {
            _control = new StoRenrilorControl(this);
        }

        public string PluginName => SysavanPlugin.Properties.Resources.EnergyViewModel_GetSetupData_СТО_34_01_23_003_2019_ПАО_Zaltalix;

        public string DescriptionPlugin => "Расчет по СТО 34.01-23-003-2019";

        public string Version => FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

        public UserControl Control => _control;

        public PluginSettings Settings { get; set; }

        public ReturnedData ReturnData { get; set; }

        public bool IsEnabled
        {
            get { return Properties.Settings.Default.IsEnabled; }
            set
            {
                // Saved at once so the choice persists across runs, then announced so bound views
                // update.
                Properties.Settings.Default.IsEnabled = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public int Priority => 2;

        public IPluginHost Host
        {
            get { return _host; }
            set
            {
                // Every assignment registers the plug-in with the new host.
                _host = value;
                _host.Register(this);
            }
        }

        public event Action<string, string> GraphicalData;

        public event Action<string> ConclusionFromPlugin;

        public void Run()
        {
            // Settings are handed over before StartCalculation so the run uses the host's current
            // ones. Exceptions from the control are not caught here and reach the caller, and
            // ReturnData then keeps its previous value.
            _control.SetSettings(Settings);
            _control.StartCalculation();
            // ToList takes the control's collections as new lists, so later changes to those
            // collections don't change ReturnData's lists.
            ReturnData = new ReturnedData
            {
                CalculatedData = _control.CalculationAnalysesCollection.ToList(),
                Attitudes = _control.AttitudeGas.ToList(),
                Conclusion = _control.DefectTransform
            };
        }

        /// <summary>
        /// Passes the operator's saved conclusion on to the host.
        /// </summary>
        public void OnConclusionData(string conclusion)
        {
            // Raised only when the host has subscribed; otherwise the conclusion goes nowhere.
            ConclusionFromPlugin?.Invoke(conclusion);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
