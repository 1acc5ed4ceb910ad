/*
 * A process-wide manager for instrument plugins, built on the generic PluginManager. The static
 * constructor creates the single instance behind a private constructor, so Instance is the only
 * way to reach it. The overrides choose which assembly files are scanned, send errors to the
 * events log and drop debug messages.
 */
using System;
using Rennodex.Panel.Common;
using Rennodex.Panel.Plugin.Common;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.Instrument.Aggregator.Helpers
{
    public class InstrumentPluginManager : PluginManager<IPlugin>
    {
        InstrumentPluginManager()
        {
            IsSingleInstancePlugin = true;
        }

        static InstrumentPluginManager()
        {
            Instance = new InstrumentPluginManager();
        }

        public static InstrumentPluginManager Instance { get; private set; }

        protected override bool FileFilter(string fileName)
        {
            if (fileName is null)
            {
                return false;
            }

            // Only files whose name contains "Rennodex", in any case, are considered plugin
            // assemblies.
            return fileName.IndexOf("Rennodex", StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        protected override void OnError(Exception e, string message)
        {
            EventsLogger.Error(this, e, message);
        }

        /// <summary>
        /// Debug messages are discarded.
        /// </summary>
        protected override void OnDebug(string message)
        {
        }

        protected override string SubFolder
        {
            get
            {
                return "";
            }
        }
    }
}
