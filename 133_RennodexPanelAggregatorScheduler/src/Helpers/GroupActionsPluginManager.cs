/*
 * Singleton plugin manager for scheduler group actions, created on first access to Instance. It
 * loads only files whose name contains "Scheduler" in any case and routes errors and debug
 * messages to the event logger.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Plugin.Common;


#nullable enable

namespace Rennodex.Panel.Aggregator.Scheduler.Helpers
{
  public class GroupActionsPluginManager : PluginManager<SchedulerGroupAction>
  {
    protected override string SubFolder => string.Empty;

    private static GroupActionsPluginManager? _instance = null;

    public static GroupActionsPluginManager Instance => _instance ?? (_instance = new GroupActionsPluginManager());

    private GroupActionsPluginManager() : base() { }

    protected override bool FileFilter(string? fileName)
    {
      // IndexOf returns -1 when the text is absent, so the negated test keeps only names
      // containing it; null names are rejected.
      return fileName != null && !(fileName.IndexOf("Scheduler", StringComparison.InvariantCultureIgnoreCase) < 0);
    }

    protected override void OnError(Exception? e, string? message)
    {
      // The incoming message is not passed on; the exception is logged with a fixed identifier
      // string.
      EventsLogger.Error(this, e, "{c853ece1-e1a3-4575-b8a9-eb1ba9e61c8e}");
    }

    protected override void OnDebug(string message)
    {
      EventsLogger.Debug(this, message);
    }

  }
}
