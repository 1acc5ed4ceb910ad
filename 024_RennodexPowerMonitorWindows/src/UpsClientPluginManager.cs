/*
 * Specializes the generic plugin manager for IUpsClient: it names this executable's own assembly,
 * gives an empty subfolder, accepts every file name and routes errors and debug messages to
 * EventsLogger.
 */
using System;
using System.Reflection;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Plugin.Common;
using Rennodex.PowerTools.UpsClients;

namespace Rennodex.PowerMonitor.Windows {
    public class UpsClientPluginManager : PluginManager<IUpsClient> {
        /// <summary>
        /// The single shared instance, since the private constructor stops other code from creating
        /// more.
        /// </summary>
        public static UpsClientPluginManager Instance = new UpsClientPluginManager();

        private UpsClientPluginManager() {
        }

        protected override Assembly UseOnlyAssebly {
            get { return typeof (UpsClientPluginManager).Assembly; }
        }

        protected override string SubFolder {
            get { return ""; }
        }

        protected override bool FileFilter(string fileName) {
            // Returns true for any name, so no file is rejected here.
            return true;
        }

        protected override void OnError(Exception e, string message) {
            EventsLogger.Error(this, e, message);
        }

        protected override void OnDebug(string message) {
            EventsLogger.Debug(this, message);
        }
    }
}
