/*
 * Singleton plugin manager for IDigitalInputPlugin implementations. The base PluginManager does
 * the loading. This subclass only supplies the assembly taken from IDigitalInputPlugin, an empty
 * subfolder, a file-name filter, and hooks that send errors and debug messages to EventsLogger.
 */
using Rennodex.AnalogTransmitter.DigitalInputPlugins;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Plugin.Common;
using System.Reflection;

namespace Rennodex.AnalogTransmitter.DigitalInputPlugins
{
    /// <summary>
    /// Менеджер плагинов цифровых входов.
    /// </summary>
    public class DigitalInputPluginManager : PluginManager<IDigitalInputPlugin>
    {
        private DigitalInputPluginManager() { }
        protected override Assembly UseOnlyAssebly => typeof(IDigitalInputPlugin).Assembly;
        protected override string SubFolder => "";
        protected override bool FileFilter(string fileName)
        {
            // Returns false for a null or empty name and for any name containing "MXIO".
            return !string.IsNullOrEmpty(fileName) && !fileName.Contains("MXIO");
        }

        protected override void OnError(System.Exception e, string message)
        {
            EventsLogger.Error(this, e, message);
        }
        protected override void OnDebug(string message)
        {
            EventsLogger.Debug(this, message);
        }

        public static DigitalInputPluginManager Instance = new DigitalInputPluginManager();
    }
}
