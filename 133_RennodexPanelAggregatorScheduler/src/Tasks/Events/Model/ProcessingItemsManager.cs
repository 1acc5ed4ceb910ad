/*
 * Singleton PluginManager for ProcessingItem types. It routes the base class's error and debug
 * reports to EventsLogger. An empty SubFolder and a FileFilter that returns true mean every file
 * name the base class offers is accepted.
 */
using System;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Plugin.Common;
namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Events.Model
{
    public class ProcessingItemsManager : PluginManager<ProcessingItem>
    {
        private static readonly ProcessingItemsManager _instance = new ProcessingItemsManager();
        public static ProcessingItemsManager Instance => _instance;

        protected override string SubFolder => string.Empty;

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
