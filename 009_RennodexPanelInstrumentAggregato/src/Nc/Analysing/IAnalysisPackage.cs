using System;
using Analytic4.Model;
using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;

/// <summary>
/// Bundles the sample data for one analysis with the device that runs it.
/// </summary>
public interface IAnalysisPackage
{
	/// <summary>
	/// Contains data for analysis 
	/// </summary>
	IAnalysisSampleInfo SampleInfo { get; set; }
	/// <summary>
	/// Contains device object
	/// </summary>
	IPeripheralDevice Device { get; }
}

public interface IAnalysisSampleInfo
{
	/// <summary>
	/// Specific of analysis
	/// </summary>
	AnalysisChromatogramPurpose Purpose { get; set; }
	/// <summary>
	/// Project
	/// </summary>
	string Project { get; set; }
	/// <summary>
	/// Method identifier
	/// </summary>
	string Method { get; set; }
	/// <summary>
	/// Read-only here; implementations supply it.
	/// </summary>
	string InstrumentMethod { get; }
	string DynamicMethod { get; set; }
	/// <summary>
	/// Channels settings
	/// </summary>
	string Channels { get; set; }
	/// <summary>
	/// Calibration level
	/// </summary>
	string CalibrationLevel { get; set; }
	/// <summary>
	/// Contains data according to type of device 
	/// </summary>
	object Tag { get; set; }
	/// <summary>
	/// Contains information about sample bank
	/// </summary>
	A4Passport Passport { get; set; }
	/// <summary>
	/// Date and time of last update
	/// </summary>
	DateTime LastUpDateTime { get; set; }
	/// <summary>
	/// Chromatogram number - chromatogram identifier in the Vega
	/// </summary>
	int ChromatogramId { get; set; }
	/// <summary>
	/// Data pack number which is associated with the chromatogram.
	/// </summary>
	int PackId { get; set; }
	/// <summary>
	/// Source of data inclusion - request of the method for the current date
	/// </summary>
	bool IsLastDateMethod { get; set; }

    /// <summary>
    /// Get local packet id
    /// </summary>
    string LocalPacketId { get; }
    /// <summary>
    /// Local packet name
    /// </summary>
    string LocalPacketName { get; }
    /// <summary>
    /// DataPackMethodId or LocalPacketId
    /// </summary>
    int? DataPackMethodId { get; set; }
}

/// <summary>
/// Purpose of the chromatogram recorded by an analysis.
/// </summary>
public enum AnalysisChromatogramPurpose
{
	Analysis,
	Calibration,
	Reference,
	Baseline,
	Idle,
	Service,
	SystemSuitability
}
