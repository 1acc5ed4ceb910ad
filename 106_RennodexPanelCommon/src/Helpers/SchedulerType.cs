/*
 * Scheduler choice of Auto, Old or New, numbered 0 to 2, with Auto as the default.
 */
using System.ComponentModel;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Common.Helpers
{
    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum SchedulerType
    {
        Auto,
        Old,
        New
    }
}
