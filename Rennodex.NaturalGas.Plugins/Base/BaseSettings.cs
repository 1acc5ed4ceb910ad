/*
 * Holds the stored options of a calculation preset. One constructor fills in defaults and takes
 * the project path from the setup's batch options when they exist. The other copies each property
 * from another preset. GetErrorDescription is the check that derived presets can override; in this
 * class it accepts any setup.
 */
using System;
using Rennodex.NaturalGas.Calculations;

namespace Rennodex.NaturalGas.Plugins.Base
{
    /// <summary>
    /// A stored settings preset of a calculation: its name, project, report path template and what
    /// the reports print.
    /// </summary>
    [Serializable]
    public class BaseSettings
    {
        public string PresetName { get; set; }
        public string RecentProjectPath { get; set; }
        /// <summary>
        /// Report path; "{0}" takes the calculation time. Empty: beside the project.
        /// </summary>
        public string ReportPathTemplate { get; set; }
        public string LaboratoryName { get; set; }
        public string ProtocolNumber { get; set; }
        public string Comments { get; set; }
        public DateTime SamplingDate { get; set; }
        public string SamplingPlace { get; set; }
        /// <summary>
        /// Paths separated by ';'.
        /// </summary>
        public string CalibrationChecklistsPaths { get; set; }
        public bool ReportShowSource { get; set; }
        public string StabilityReportPath { get; set; }
        public string TraceabilityReportPath { get; set; }
        public string GraduationReportPath { get; set; }
        /// <summary>
        /// Significant digits of values printed without an uncertainty.
        /// </summary>
        public int ReportRoundLength { get; set; }

        public BaseSettings(CalculationSetupData csdata)
        {
            PresetName = string.Empty;
            // Without setup data or batch options the project path starts as empty instead of
            // null, like the other text defaults.
            RecentProjectPath = csdata != null && csdata.BatchOptions != null ? csdata.BatchOptions.ProjectPath : string.Empty;
            ReportPathTemplate = string.Empty;
            LaboratoryName = string.Empty;
            ProtocolNumber = string.Empty;
            Comments = string.Empty;
            // The sampling date defaults to the day the preset is made, with the time of day at
            // midnight.
            SamplingDate = DateTime.Today;
            SamplingPlace = string.Empty;
            CalibrationChecklistsPaths = string.Empty;
            ReportShowSource = true;
            StabilityReportPath = string.Empty;
            TraceabilityReportPath = string.Empty;
            GraduationReportPath = string.Empty;
            ReportRoundLength = 4;
        }

        /// <summary>
        /// Each property is a string, DateTime, bool or int, so the copy shares no mutable state
        /// with other and later edits to either stay separate. A null other throws
        /// NullReferenceException on the first read.
        /// </summary>
        public BaseSettings(BaseSettings other)
        {
            PresetName = other.PresetName;
            RecentProjectPath = other.RecentProjectPath;
            ReportPathTemplate = other.ReportPathTemplate;
            LaboratoryName = other.LaboratoryName;
            ProtocolNumber = other.ProtocolNumber;
            Comments = other.Comments;
            SamplingDate = other.SamplingDate;
            SamplingPlace = other.SamplingPlace;
            CalibrationChecklistsPaths = other.CalibrationChecklistsPaths;
            ReportShowSource = other.ReportShowSource;
            StabilityReportPath = other.StabilityReportPath;
            TraceabilityReportPath = other.TraceabilityReportPath;
            GraduationReportPath = other.GraduationReportPath;
            ReportRoundLength = other.ReportRoundLength;
        }

        /// <summary>
        /// Why the setup cannot run with these settings, or null.
        /// </summary>
        public virtual string GetErrorDescription(CalculationSetupData csdata, CalculationDescription dcdesc)
        {
            // A null result means no error, so the base settings never block a setup.
            return null;
        }
    }
}
