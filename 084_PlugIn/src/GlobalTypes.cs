/*
 * Defines the plugin contract: a plugin exposes its name, description, version, a UI control,
 * settings and returned data, and priority; it raises property-change notifications and two string
 * events, and is started through Run. A host accepts plugins through Register.
 */
using System;

namespace PlugIn
{
    public interface IPlugin : System.ComponentModel.INotifyPropertyChanged
    {
        string PluginName { get; }
        string DescriptionPlugin { get; }
        string Version { get; }
        System.Windows.Controls.UserControl Control { get; }
        PluginSettings Settings { get; set; }
        ReturnedData ReturnData { get; set; }
        bool IsEnabled { get; set; }
        int Priority { get; }     

        event Action<string, string> GraphicalData; 
        event Action<string> ConclusionFromPlugin;

        void Run();

        //регистратор
        IPluginHost Host { get; set; }
    }

    //регистратор
    public interface IPluginHost
    {
        /// <summary>
        /// Returns a bool, so the caller can tell whether the host accepted the plugin.
        /// </summary>
        bool Register(IPlugin plug);
    }

    public enum DeviceType
    { 
        Transformer,
        Enter
    }

    /// <summary>
    /// Lists report export choices, and None is the only member without a localized description.
    /// </summary>
    public enum ReportPlugin
    {
        [Helpers.LocalizedDescription("ExportToXlsx", typeof(Properties.Resources))]
        Xlsx,
        [Helpers.LocalizedDescription("SmartReport", typeof(Properties.Resources))]
        SmartReport,
        None
    }

}
