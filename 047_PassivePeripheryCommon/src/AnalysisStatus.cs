/*
 * Lists analysis states with fixed integer values, so stored numbers keep their meaning.
 */
using System.ComponentModel;
using System.Reflection;

namespace PassivePeripheryCommon
{
    /// <summary>
    /// TypeDescriptor.GetConverter returns this converter for the enum.
    /// </summary>
    [TypeConverter(typeof(Helpers.ResourceEnumConverter))]
    public enum AnalysisStatus
    {
        Waiting = 0,
        Analysis = 1,
        Finished = 2,
        Missing = 3,
        Paused = 4,
        RunMethod = 5,
        WaitingStart = 6,
        Interrupted = 7,
        NotActive = 8,
    }
}
