/*
 * Wraps the common Serializer for scheduler elements, passing ParamTypes as known types on every
 * call. This lets concrete task, event and action subclasses, plus UserFieldValues, be written and
 * read back polymorphically.
 */
using System.IO;
using System.Linq;

using Rennodex.Panel.Aggregator.Scheduler.GroupActions.Universal;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;


namespace Rennodex.Panel.Aggregator.Scheduler.Helpers
{
  using System;

  public static class SchedulerSerializer
  {
    /// <summary>
    /// Built once at type initialization, which triggers TypesCollector's assembly scan. Concrete
    /// subclasses found in Scheduler-named assemblies are included.
    /// </summary>
    public static readonly Type[] ParamTypes = TypesCollector
      .GetTypes<SchedulerTask>()
      .Concat(TypesCollector.GetTypes<SchedulerEvent>())
      .Concat(TypesCollector.GetTypes<SchedulerGroupAction>())
      .Concat(TypesCollector.GetTypes<SchedulerSingleAction>())
      .Concat([typeof(UserFieldValues)])
      .ToArray();

    public static string Serialize<T>(this T schedulerElement) where T : SchedulerElement =>
      Serializer.SerializeToStrig(schedulerElement, ParamTypes);

    public static T Deserialize<T>(string source) where T : SchedulerElement
    {
      // A null or empty source yields a new default instance instead of a parse.
      return string.IsNullOrEmpty(source) ? Activator.CreateInstance<T>() : Serializer.DeserializeFromString<T>(source, ParamTypes);
    }

    public static void Serialize<T>(this T schedulerElement, Stream stream) where T : SchedulerElement =>
      Serializer.SerializeToStream(schedulerElement, stream, ParamTypes);

    public static void Serialize<T>(this T schedulerElement, string fileName) where T : SchedulerElement =>
      Serializer.SerializeToFile(schedulerElement, fileName, ParamTypes);

    public static T Deserialize<T>(Stream stream) where T : SchedulerElement
    {
      // Rewinds first, so a stream just written can be read back; the stream must therefore
      // support seeking.
      stream.Position = 0;
      return Serializer.DeserializeFromStream<T>(stream, ParamTypes);
    }

    public static T DeserializeF<T>(string fileName) where T : SchedulerElement =>
      Serializer.DeserializeFromFile<T>(fileName, ParamTypes);
  }
}
