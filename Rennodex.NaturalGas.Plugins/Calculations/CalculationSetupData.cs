using System;
using System.Windows.Forms;
using Rennodex.IO.ProjectAccess;

namespace Rennodex.NaturalGas.Calculations
{
    /// <summary>
    /// What the host hands a calculation: its window, protection key, program version, project,
    /// stored presets and, in batch mode, the batch options; the setup leaves its result here.
    /// </summary>
    public class CalculationSetupData
    {
        public IWin32Window MainForm { get; set; }
        public IProtectionDevice ProtectionDevice { get; set; }
        public Version ProgramVersion { get; set; }
        public ProjectAccessManager ProjectAccessManager { get; set; }
        public IPresetProvider PresetProvider { get; set; }
        /// <summary>
        /// Null in interactive mode.
        /// </summary>
        public BatchOptions BatchOptions { get; set; }
        public CalculationData SetupResult { get; set; }
    }

    /// <summary>
    /// A batch run: preset, project, start injection and how many injections from it.
    /// </summary>
    public class BatchOptions
    {
        public string PresetName { get; set; }
        public string ProjectPath { get; set; }
        public string InjectionIdentifier { get; set; }
        public int InjectionCount { get; set; }
    }

    /// <summary>
    /// The outcome of a setup: the injections of the project and those used, the settings, the
    /// report paths.
    /// </summary>
    public class CalculationData
    {
        public InjectionList InjectionsFull { get; set; }
        public InjectionList InjectionsUsed { get; set; }
        public object Options { get; set; }
        public string ReportPathWeb { get; set; }
        public string ReportPathXml { get; set; }
    }

    /// <summary>
    /// The hardware protection key.
    /// </summary>
    public interface IProtectionDevice
    {
        bool IsActive();
    }

    /// <summary>
    /// Settings presets stored by the host for a calculation.
    /// </summary>
    public interface IPresetProvider
    {
        /// <summary>
        /// The stored presets of type T (args: the setup data).
        /// </summary>
        System.Collections.Generic.List<T> GetPresets<T>(params object[] args);
    }
}
