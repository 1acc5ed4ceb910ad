/*
 * Tracks, for each of five start channels, the chromatogram identifiers reported for that channel,
 * held in static lists shared by every caller in the process. SetChromatogramId replaces a
 * channel's entry with a new one, so after a set the list holds at most one item.
 * RemoveChromatogramId drops the entries that match a project and id. Callers can read one channel
 * as an array or get every channel's entries as formatted strings.
 */
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Panel.Common.Helpers;

public class MessageChromatogramId
{
    public string Project { get; set; }

    public int ChromatogramId { get; set; }

    internal string TaskId { get; set; }
}

public static class CurrentChromatogramHelper
{
    /// <summary>
    /// There are five lists, so valid channel indexes are 0 to 4. Set and Remove ignore any other
    /// index, while GetChromatogramIds throws IndexOutOfRangeException for one.
    /// </summary>
    private static List<MessageChromatogramId>[] _startChannels = new List<MessageChromatogramId>[]
    {
        new List<MessageChromatogramId>(),
        new List<MessageChromatogramId>(),
        new List<MessageChromatogramId>(),
        new List<MessageChromatogramId>(),
        new List<MessageChromatogramId>()
    };

    public static MessageChromatogramId[] GetChromatogramIds(int startChannel)
    {
        return _startChannels[startChannel].ToArray();
    }

    public static string[] GetAllChromatogramIds(int count)
    {
        // Flattens the lists in channel order and formats each entry as "Project #Id"; for
        // example, project A with id 7 gives "A #7".
        return _startChannels.SelectMany(sch => sch.ToArray()).Select(c => $"{c.Project} #{c.ChromatogramId}").ToArray();
    }

    public static void SetChromatogramId(int startChannel, string taskId, string project, int chromatogramId)
    {
        if (_startChannels.Length <= startChannel || startChannel < 0) return;

        // Ids of zero or below are ignored. A project and id pair that is already present is also
        // ignored, so its stored task id stays unchanged.
        if (chromatogramId <= 0 || _startChannels[startChannel].Any(ch => ch.ChromatogramId == chromatogramId && ch.Project == project)) return;

        // Clearing first makes the new id replace the channel's previous one instead of adding to
        // it.
        _startChannels[startChannel].Clear();
        _startChannels[startChannel].Add(new MessageChromatogramId() { Project = project, ChromatogramId = chromatogramId, TaskId = taskId });
    }

    public static void RemoveChromatogramId(int startChannel, string taskId, string project, int chromatogramId)
    {
        if (_startChannels.Length <= startChannel || startChannel < 0) return;

        _startChannels[startChannel].Where(ch => ch.ChromatogramId == chromatogramId && ch.Project == project)
            .ProcessAll(c => _startChannels[startChannel].Remove(c));
    }
}
