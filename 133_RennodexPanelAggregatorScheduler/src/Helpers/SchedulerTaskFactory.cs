/*
 * Creates tasks of type T by calling CreateInstance on a single prototype built the first time T
 * is used.
 */
using Rennodex.Panel.Aggregator.Scheduler.Model;


namespace Rennodex.Panel.Aggregator.Scheduler.Helpers
{
  public class SchedulerTaskFactory<T> where T : SchedulerTask
  {
    private static readonly T Factory;

    static SchedulerTaskFactory()
    {
      Factory = Activator.CreateInstance<T>();
    }

    public static T CreateTask() => (T)Factory.CreateInstance();
  }
}
