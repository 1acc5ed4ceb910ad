/*
 * Provides the single shared plugin manager for SchedulerTask plugins. It is configured with an
 * empty subfolder and a file filter that accepts every file name, and it sends the base class's
 * error and debug reports to EventsLogger.
 */
using System;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.Aggregator.Scheduler.Model
{
    public class TaskPluginManager : PluginManager<SchedulerTask>
    {
        private static readonly TaskPluginManager _instance = new TaskPluginManager();

        public static TaskPluginManager Instance { get { return _instance; } }

        /// <summary>
        /// The private constructor makes Instance the only instance.
        /// </summary>
        private TaskPluginManager()
        {
        }

        protected override string SubFolder
        {
            get { return ""; }
        }

        protected override bool FileFilter(string fileName)
        {
            return true;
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
