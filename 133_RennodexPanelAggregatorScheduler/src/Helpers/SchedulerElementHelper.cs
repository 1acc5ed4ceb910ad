/*
 * Extension methods that walk up the Parent chain of scheduler elements to the nearest ancestor of
 * a wanted type, plus one that gathers every sync point of every task of a scheduler's events into
 * an array.
 */
using System.Collections.Generic;
using System.Linq;

using Rennodex.Panel.Aggregator.Scheduler.Model;


namespace Rennodex.Panel.Aggregator.Scheduler.Helpers
{
  public static class SchedulerElementHelper
  {
    /// <summary>
    /// Matches T or any subtype and returns null when the chain ends without a match.
    /// </summary>
    public static T? GetParent<T>(this SchedulerElement element) where T : SchedulerElement
    {
      if (element.Parent is T val)
      {
        return val;
      }

      return element.Parent != null ? GetParent<T>(element.Parent) : null;
    }

    /// <summary>
    /// Unlike the generic form, this one matches only the exact type, not subclasses.
    /// </summary>
    public static SchedulerElement? GetParent(this SchedulerElement element, Type parentType)
    {
      if (element.Parent == null)
      {
        return null;
      }

      var p = element.Parent as SchedulerElement;

      if (p?.GetType() == parentType)
      {
        return p;
      }

      return element.Parent != null ? GetParent(element.Parent, parentType) : null;
    }

    public static IEnumerable<SchedulerSyncPoint> GetAllSyncPoints(this Model.Scheduler scheduler) =>
      scheduler.Events
        .SelectMany(ch => ch.Tasks)
        .SelectMany(t => t.SyncPoints)
        .ToArray();
  }
}
