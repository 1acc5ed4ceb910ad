/*
 * Singleton plugin manager that supplies the transmitter data provider plugins and sends its
 * errors and debug messages to EventsLogger.
 */
using System;
using System.Reflection;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.AnalogTransmitter.DataProvider
{
    public class ProviderPluginManager : PluginManager<ITransmitterDataProviderPlugin>
    {
        /// <summary>
        /// Because the constructor is private, this field holds the only instance.
        /// </summary>
        public static ProviderPluginManager Instance = new ProviderPluginManager();
        
        protected override Assembly UseOnlyAssebly 
        {
            get {return typeof (ITransmitterDataProviderPlugin).Assembly;}            
        }
        
        protected override string SubFolder
        {
            get { return ""; }
        }


		private ProviderPluginManager() 
		{}

        protected override bool FileFilter(string fileName)
        {
            // Contains is case-sensitive, so a file name with a lowercase "mxio" is not excluded;
            // null and empty names are rejected.
            return !string.IsNullOrEmpty(fileName) && !fileName.Contains("MXIO"); 
        }

        protected override void OnError(Exception e, string message)
        {
            EventsLogger.Error(this, e, message);
        }

        protected override void OnDebug(string message)
        {
            EventsLogger.Debug(this, message);
        }
    }
}
