/*
 * Extension that tells whether a set of scheduler weekday flags includes the current local day.
 */
using Rennodex.Panel.Aggregator.Scheduler.Model;


namespace Rennodex.Panel.Aggregator.Scheduler.Helpers
{
  public static class DayOfWeekHelper
  {
    public static bool IsToday(this SchedulerDayOfWeek day)
    {
      // Maps DateTime.Now's day, in local time, to the matching flag. A value with several flags,
      // such as Monday|Friday, is true on each of those days.
      switch (DateTime.Now.DayOfWeek)
      {
        case DayOfWeek.Sunday:
          return day.HasFlag(SchedulerDayOfWeek.Sunday);
        case DayOfWeek.Monday:
          return day.HasFlag(SchedulerDayOfWeek.Monday);
        case DayOfWeek.Tuesday:
          return day.HasFlag(SchedulerDayOfWeek.Tuesday);
        case DayOfWeek.Wednesday:
          return day.HasFlag(SchedulerDayOfWeek.Wednesday);
        case DayOfWeek.Thursday:
          return day.HasFlag(SchedulerDayOfWeek.Thursday);
        case DayOfWeek.Friday:
          return day.HasFlag(SchedulerDayOfWeek.Friday);
        case DayOfWeek.Saturday:
          return day.HasFlag(SchedulerDayOfWeek.Saturday);
        // Reached only for a DayOfWeek value outside the seven defined days.
        default:
          throw new ArgumentOutOfRangeException();
      }
    }
  }
}
