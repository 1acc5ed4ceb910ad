/*
 * Holds the string keys for the diode array detector's parameters, grouped in the nested
 * ParameterNames class. They cover lamp times and switch states, shutter, filter, bandwidth, input
 * and output signals, fault state and firmware version.
 */
namespace Rennodex.Panel.HPLC.Calnoren.PDA
{
    /// <summary>
    /// Names of the detector's parameters.
    /// </summary>
    public static class Components
    {
        /// <summary>
        /// These are const fields, so C# copies their values into every assembly that uses them.
        /// Changing a value takes effect there only after that assembly is rebuilt.
        /// </summary>
        public static class ParameterNames
        {
            public const string DeuteriumLampUseTime = "DeuteriumLampUseTime";
            public const string TungstenLampUseTime = "TungstenLampUseTime";
            public const string DeuteriumLampTime = "DeuteriumLampTime";
            public const string TungstenLampTime = "TungstenLampTime";
            public const string IsDeuteriumLampOnMode = "IsDeuteriumLampOn";
            public const string IsDeuteriumLampOn = "IsDeuteriumLampOn";
            public const string IsTungstenLampOnMode = "IsTungstenLampOn";
            public const string IsTungstenLampOn = "IsTungstenLampOn";
            public const string IsShutterOn = "IsShutterOn";
            public const string IsFilterOn = "IsFilterOn";
            public const string BandWidth = "BandWidth";
            public const string MarkInput = "MarkInput";
            public const string StartInput = "StartInput";
            public const string ReadyInput = "ReadyInput";
            public const string MarkOutput = "MarkOutput";
            public const string StartOutput = "StartOutput";
            public const string ReadyOutput = "ReadyOutput";
            public const string FaultStatus = "FaultStatus";
            public const string IsFaultOn = "IsFaultOn";
            public const string FirmwareVersion = "FirmwareVersion";
        }
    }
}
