/*
 * Sends an audit entry for the current aggregator profile to the audit endpoint under auth_url.
 * The entry carries the profile's user and instrument name. Its details field holds a second
 * serialized object made of a resource key built from the message and the message arguments.
 * timestamp and device are never set here.
 */
using System.Text.RegularExpressions;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;

namespace Rennodex.Panel3.Helpers;

internal class AuditRecord
{
    public string? timestamp { get; set; }
    public string? userId { get; set; }
    public string? serviceId { get; set; }
    public string? actionId { get; set; }
    public string? details { get; set; }
    public string? device { get; set; }
}

internal class AuditRecordDetails
{
    public string? resourceKey { get; set; }
    public string[] args { get; set; } = [];
}

public static class Audit
{
    public static HttpResponseMessage Write(string message, string[] messageParams, AuditRecordType recordType)
    {
        var str = new Uri(CommandLine.auth_url + "/audit");
        var instrumentProfile = AggregatorProfileManager.Profiles[CommandLine.ProfileId];
        if (instrumentProfile == null)
        {
            // With no profile for the current ProfileId nothing is posted and the caller gets
            // null.
            return null;
        }

        var userId = instrumentProfile.UserId;
        var instrumentName = instrumentProfile.Name;
        var prefix = "";
        // Only scheduler messages get this prefix; any other record type uses the transformed
        // message alone.
        if(recordType==AuditRecordType.SchedulerMessage)
            prefix = "~classes~Audit.instrument.scheduler.journal.";
        var record = new AuditRecord
        {
            userId = userId,
            actionId = "change",
            serviceId = $"instrument={instrumentName}",
            details = Serializer.JsonSerializeToString(new AuditRecordDetails
            {
                resourceKey = prefix+TransformKey(message),
                args = messageParams
            })
        };
        return HttpHelper.Post(str.ToString(), Serializer.JsonSerializeToString(record));
    }
    /// <summary>
    /// Turns free text into a key: trim it, drop dots, map hyphens, whitespace and apostrophes to
    /// "_", then punctuation and brackets to "$". For example "Run started: ok." becomes
    /// "Run_started$_ok".
    /// </summary>
    static string TransformKey(string message)
    {
        var t = Regex.Replace(message.Trim(), @"\.", string.Empty);
        t=Regex.Replace(t,@"[-\s']","_");
        t = Regex.Replace(t, @"[\?@:;!\{\}\[\]\(\)#,\/]", "$");
        return t;
    }

}
