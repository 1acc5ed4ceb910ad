/*
 * Holds one named set of calculation settings: the base CalculationOptions plus report header
 * data, linked report paths and print settings. A new preset starts from defaults and takes the
 * project path from the batch options when they are given. The copy constructor copies each field
 * declared here and leaves the rest to the base copy constructor. Clone builds a
 * CalculationPreset71P7 through it, so a derived preset type has to override Clone to keep its own
 * type and fields.
 */
using System;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;

namespace Rennodex.NaturalGas.Calculations.GOST31371P7
{
    /// <summary>
    /// A stored settings preset of a GOST 31371.7-family calculation: the algorithm options plus
    /// what the reports print (laboratory, protocol, sampling, linked reports, rounding).
    /// </summary>
    public class CalculationPreset71P7 : CalculationOptions, ICloneable
    {
        public string PresetName { get; set; }
        public string RecentProjectPath { get; set; }
        public string LaboratoryName { get; set; }
        public string ProtocolNumber { get; set; }
        public DateTime SamplingDate { get; set; }
        public string SamplingPlace { get; set; }
        public string Comments { get; set; }
        public string StabilityReportPath { get; set; }
        public string TraceabilityReportPath { get; set; }
        public string GraduationReportPath { get; set; }
        /// <summary>
        /// Paths separated by ';'.
        /// </summary>
        public string CalibrationChecklistsPaths { get; set; }
        /// <summary>
        /// Significant digits of values printed without an uncertainty.
        /// </summary>
        public int ReportRoundLength { get; set; }
        public bool ReportShowSource { get; set; }
        public bool ReportShowComposite { get; set; }

        /// <summary>
        /// DynamicCalculationBase creates a default preset of the description's options type
        /// through Activator, passing a CalculationSetupData. Options types therefore need a
        /// constructor of this shape.
        /// </summary>
        public CalculationPreset71P7(CalculationSetupData csdata)
        {
            PresetName = string.Empty;
            // csdata may be null. In that case, or when there are no batch options, the path
            // starts as an empty string rather than null.
            RecentProjectPath = csdata != null && csdata.BatchOptions != null ? csdata.BatchOptions.ProjectPath : string.Empty;
            LaboratoryName = string.Empty;
            ProtocolNumber = string.Empty;
            // The sampling date defaults to today at midnight, the day the preset is created.
            SamplingDate = DateTime.Today;
            SamplingPlace = string.Empty;
            Comments = string.Empty;
            StabilityReportPath = string.Empty;
            TraceabilityReportPath = string.Empty;
            GraduationReportPath = string.Empty;
            CalibrationChecklistsPaths = string.Empty;
            ReportRoundLength = 4;
            // By default the report shows the source and not the composite.
            ReportShowSource = true;
            ReportShowComposite = false;
        }

        /// <summary>
        /// other must not be null, because its fields are read directly after the base copy.
        /// </summary>
        public CalculationPreset71P7(CalculationPreset71P7 other)
            : base(other)
        {
            // Every field declared in this class is copied here. A field added to the class must
            // also be added here, or clones will lose it.
            PresetName = other.PresetName;
            RecentProjectPath = other.RecentProjectPath;
            LaboratoryName = other.LaboratoryName;
            ProtocolNumber = other.ProtocolNumber;
            SamplingDate = other.SamplingDate;
            SamplingPlace = other.SamplingPlace;
            Comments = other.Comments;
            StabilityReportPath = other.StabilityReportPath;
            TraceabilityReportPath = other.TraceabilityReportPath;
            GraduationReportPath = other.GraduationReportPath;
            CalibrationChecklistsPaths = other.CalibrationChecklistsPaths;
            ReportRoundLength = other.ReportRoundLength;
            ReportShowSource = other.ReportShowSource;
            ReportShowComposite = other.ReportShowComposite;
        }

        /// <summary>
        /// It is virtual so that derived presets can return their own type.
        /// </summary>
        public virtual object Clone()
        {
            return new CalculationPreset71P7(this);
        }
    }
}
