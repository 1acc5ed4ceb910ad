/*
 * Wraps the IEEE C57.104 calculation as a host plug-in. The host sets Host, which registers the
 * plug-in, and Settings, then calls Run. Run fills the grid and conclusion of Control and stores
 * the same results in ReturnData. The enabled flag lives in the user settings and is announced
 * through PropertyChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using PlugIn;
using PlugIn.Helpers;

namespace IeeePlugIn
{
    /// <summary>
    /// Plug-in of the IEEE method: runs IeeeCalculation on the checked analyses and the IEEE level
    /// limits, shows the rows and the conclusion, and hands them back to the host.
    /// </summary>
    public class PlugIn : IPlugin
    {
        private IPluginHost _host;
        private readonly DataGrid _rows = new DataGrid { IsReadOnly = true };
        private readonly TextBlock _conclusion = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(4) };
        private readonly UserControl _control = new UserControl();

        /// <summary>
        /// The conclusion is docked to the bottom and added before the grid. As the panel's last
        /// child, the grid then fills the remaining space.
        /// </summary>
        public PlugIn()
        {
            var panel = new DockPanel();
            DockPanel.SetDock(_conclusion, Dock.Bottom);
            panel.Children.Add(_conclusion);
            panel.Children.Add(_rows);
            _control.Content = panel;
        }

        public string PluginName => SysavanPlugin.Properties.Resources.EnergyViewModel_PluginSelectionChanged_Расчет_по_IEEE;

        public string DescriptionPlugin => "Расчет по IEEE Std C57.104";

        /// <summary>
        /// Read from the file version of the assembly file this code is loaded from.
        /// </summary>
        public string Version => FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

        public UserControl Control => _control;

        public PluginSettings Settings { get; set; }

        public ReturnedData ReturnData { get; set; }

        public bool IsEnabled
        {
            get { return Properties.Settings.Default.IsEnabled; }
            set
            {
                // Saved at once so the choice survives a restart, then announced so bound views
                // update.
                Properties.Settings.Default.IsEnabled = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public int Priority => 3;

        public IPluginHost Host
        {
            get { return _host; }
            set
            {
                // Registration happens on every assignment, so each host handed to the plug-in is
                // told of it at once.
                _host = value;
                _host.Register(this);
            }
        }

        public event Action<string, string> GraphicalData;

        public event Action<string> ConclusionFromPlugin;

        public void Run()
        {
            try
            {
                var calculation = new IeeeCalculation(Settings.Accuracy, Settings.ShowNotAnalysedComponent);
                ObservableCollection<Attitude> attitudes;
                // ToList runs the calculation once, and that one list feeds both the grid and
                // ReturnData. The attitudes come back through the out parameter.
                var rows = calculation.Calculate(Settings.Analyses, Settings.VoltageClasses, out attitudes).ToList();
                _rows.ItemsSource = rows;
                _conclusion.Text = calculation.DefectsTransformer;
                ReturnData = new ReturnedData
                {
                    CalculatedData = rows,
                    Attitudes = attitudes.ToList(),
                    Conclusion = calculation.DefectsTransformer
                };
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so Run returns normally. ReturnData is
                // replaced only when every step before it succeeded; otherwise it keeps its
                // previous value.
                Logger.Write(e);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
