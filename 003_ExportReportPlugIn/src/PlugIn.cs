/*
 * Provides a plugin whose interface is a ReportControl. Assigning Host registers the plugin with
 * that host, and Run passes the current Settings and ReturnData into the control. The enabled flag
 * is kept in saved application settings.
 */
using PlugIn;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Controls;
 using SysavanPlugin.Properties;

namespace ExportReportPlugIn
{
 public class PlugIn : IPlugin, INotifyPropertyChanged
 {
 private IPluginHost _host;
 private string _pluginName = Resources.PlugIn_PluginName_Экспорт_отчета_в_Excel;

 public string PluginName => _pluginName;

 private string _descriptionPlugin = Resources.PlugIn_DescriptionPlugin_Плагин_экспорта_отчетов_в_Excel;

 public string DescriptionPlugin => _descriptionPlugin;

 public string Version => GetVersion();

 /// <summary>
 /// Created once per plugin; Control returns this same instance, which is what lets Run cast it to
 /// ReportControl.
 /// </summary>
 private UserControl _control = new ReportControl();

 public UserControl Control => _control;

 public PluginSettings Settings { get; set; }

 public ReturnedData ReturnData { get; set; }

 public bool IsEnabled
 {
 get
 {
 return Properties.Settings.Default.IsEnabled;
 }
 set
 {
 Properties.Settings.Default.IsEnabled = value;
 // Saved at once so the flag survives a restart, then bindings are notified.
 Properties.Settings.Default.Save();
 OnPropertyChanged(nameof(IsEnabled));
 }
 }

 public int Priority => 10;

 public IPluginHost Host {
 get => _host;
 set {
 _host = value;
 // Each assignment registers this plugin with the new host.
 _host.Register(this);
 } }

 private string GetVersion()
 {
 // Reads the file version from the assembly file that holds this code.
 return
 FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
 }

 public event Action<string, string> GraphicalData;

 public event Action<string> ConclusionFromPlugin;

 public void Run()
 {
 var reportControl = (ReportControl)Control;
 // Values are copied into the control only when Run is called, so later changes need another Run.
 reportControl.SetSettings(Settings);
 reportControl.CalcPluginData = ReturnData;
 }

 public event PropertyChangedEventHandler PropertyChanged;

 protected virtual void OnPropertyChanged(string propertyName)
 {
 PropertyChangedEventHandler handler = PropertyChanged;
 handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
 }
 }
}
