/*
 * Kinds of audit record; the only one listed is scheduler messages.
 */
namespace Rennodex.Panel3.Helpers
{
    public enum AuditRecordType
    {
        SchedulerMessage,
    }
}
