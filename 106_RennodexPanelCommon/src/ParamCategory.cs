/*
 * Long flag set of parameter categories, one bit each from None (bit 0) to Unknown (bit 50), with
 * a few aliases.
 */
using System;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Common
{
    [Flags]
    public enum ParamCategory : long
    {
        /// <summary>
        /// None is bit 0, not zero, so HasFlag(None) is a real test and a value of 0 has no name.
        /// </summary>
        None = 1 << 0,
        Config = 1 << 1,
        Expert = 1 << 2,
        State = 1 << 3,
        Info = 1 << 4,
        Session = 1 << 5,
        Diagnostic = 1 << 6,
        Message = 1 << 7,
        Mode = 1 << 8,
        Ignition = 1 << 9,
        Cooling = 1 << 10,
        Group = 1 << 11,
        Postrun = 1 << 12,
        AlarmMessage = 1 << 13,
        HiddenMessage = 1 << 14,
        Signal = 1 << 15,
        Installed = 1 << 16,
        Analysis = 1 << 17,
        RandomParam = 1 << 18,
        Common = 1 << 19,
        GrParam = 1 << 20,
        AnalysisData = 1 << 21,
        Yaxis = 1 << 22,
        ChartChannel = 1 << 23,
        ComplexSwitchable = 1 << 24,
        ComplexScalable = 1 << 25,
        ComplexCascade = 1 << 26,
        Report = 1 << 27,
        Panel = 1 << 28,
        Output = 1 << 29,
        Table = 1 << 30,
        /// <summary>
        /// 1L is needed from bit 31 on. 1 &lt;&lt; 31 is a negative int, and widening it to long
        /// would also set bits 32 to 63.
        /// </summary>
        Method = 1L << 31,
        Measured = 1L << 32,
        Temperature = 1L << 33,
        CycleTime = 1L << 34,
        AllModes = 1L << 35,
        DeviceSetting = 1L << 36,
        DeviceStates = 1L << 37,
        Event = 1L << 38,
        Vector = 1L << 39,
        Other = 1L << 40,
        // Kinds of a GC device parameter (the emulator sets the values each kind carries by them).
        Pressure = 1L << 41,
        Flow = 1L << 42,
        HeatingExecute = 1L << 43,
        PowerExecute = 1L << 44,
        Level = 1L << 45,
        Frequency = 1L << 46,
        Detector = 1L << 47,
        Valve = 1L << 48,
        Operator = 1L << 49,
        Unknown = 1L << 50,

        // Other names callers use.
        Analog = Signal,
        InfoParam = Info,
        Diagnostics = Diagnostic,

        /// <summary>
        /// 0xffff covers bits 0 to 15 only, None through Signal. Installed (1 &lt;&lt; 16) and
        /// every category above it fall outside All.
        /// </summary>
        All = 0xffff
    }
}
