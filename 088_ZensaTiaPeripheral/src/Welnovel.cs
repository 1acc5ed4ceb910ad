/*
 * Plain data types for a device's modes, configuration parameters and autosampler volumes, and for
 * commands made of a command kind plus one string argument. WelnovelUISettings holds the whole
 * picture: a list of modes, each with its own parameters, a device-wide parameter list, and the
 * nine autosampler volumes. CommandParameters and CalibrationParameters pair an autosampler number
 * with either a run action or a calibration.
 */
using Rennodex.Panel.MelsaNia.Model;

namespace ZensaTia.Peripheral
{
    // What the device exchanges as JSON with its user interface.

    public class WelnovelUISettings
    {
        public WelnovelModeEx[] Modes { get; set; }

        public WelnovelConfigEx Configuration { get; set; }

        public AutosamplerEx Autosampler { get; set; }
    }

    public class WelnovelModeEx
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public WelnovelParameter[] Parameters { get; set; }
    }

    public class WelnovelConfigEx
    {
        public WelnovelParameter[] Parameters { get; set; }
    }

    public class WelnovelParameter
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public bool IsEnabled { get; set; }

        /// <summary>
        /// Value is typed object, so what it holds after JSON reading depends on the serializer;
        /// Type travels beside it so the value's type is known by name.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Name of the value's type.
        /// </summary>
        public string Type { get; set; }
    }

    public enum WelnovelCommand
    {
        AddMode,
        DeleteMode,
        RefreshMode,
        RunCalibration,
        RunCommand,
    }

    public class WelnovelCommandProxy
    {
        public WelnovelCommand Command { get; set; }

        public string Parameter { get; set; }
    }

    public class CommandParameters
    {
        public AutoSamplerNumber samplerNumber { get; set; }

        public RunningControl commandType { get; set; }
    }

    public class CalibrationParameters
    {
        public bool isCalibration { get; set; }

        public AsCalibration calibration { get; set; }

        public AutoSamplerNumber samplerNumber { get; set; }
    }

    /// <summary>
    /// The solvent and waste volumes of the autosampler.
    /// </summary>
    public class AutosamplerEx
    {
        public double A0 { get; set; }

        public double A1 { get; set; }

        public double A2 { get; set; }

        public double B0 { get; set; }

        public double B1 { get; set; }

        public double B2 { get; set; }

        public double W0 { get; set; }

        public double W1 { get; set; }

        public double W2 { get; set; }
    }

    /// <summary>
    /// Control value of the autosampler action packet; members numbered in declaration order.
    /// </summary>
    public enum RunningControl
    {
        /// <summary>
        /// Declaration order gives Reset = 0, Stop = 1, Start = 2, so reordering the members
        /// changes the numbers sent.
        /// </summary>
        Reset,
        Stop,
        Start,
    }
}
