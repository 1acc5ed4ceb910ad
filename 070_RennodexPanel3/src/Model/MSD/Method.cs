/*
 * Defines the settings of an instrument method and copies them to and from a MethodPacket. Method
 * holds the shared settings. MrmMethod adds an array of segments, and DmrmMethod adds one MrmScan
 * whose components each list their Q1/Q2 scans. The JSON attributes tag each subclass with its
 * name, so a Method-typed value deserializes as the right subclass. MethodConverter fills an
 * existing Method from a packet and writes a Method's shared fields into an existing packet.
 */
using Rennodex.Panel.MSD;
using System.Text.Json.Serialization;

namespace Rennodex.Panel3.Model.MSD;

[JsonPolymorphic]
[JsonDerivedType(typeof(MrmMethod), "MrmMethod")]
[JsonDerivedType(typeof(DmrmMethod), "DmrmMethod")]
public abstract class Method
{
    public EMethodScanFormat scanFormat { get; set; }
    public uint analysisTime10us { get; set; }
    public EMethodAnalysisTimeSource analysisTimeSource { get; set; }
    public double ionSourceTemperature { get; set; }
    public double transferLineTemperature { get; set; }
    public double q1Temperature { get; set; }
    public double q2Temperature { get; set; }
    public double ccGasFlow { get; set; }
    public double calGasFlow { get; set; }
    public EIonizationTypeCode ionizationType { get; set; }
    public EMethodScanMode scanMode { get; set; }
    public MethodCi ci { get; set; }
}

public class MrmMethod : Method
{
    public MethodSegment[] segments { get; set; }
    /// <summary>
    /// Hides the base scanMode, so any write through a Method reference, as in ToMethod, sets the
    /// base property and not this one.
    /// </summary>
    public new EMethodScanMode scanMode { get; set; }
}

public class DmrmMethod : Method
{
    public MrmScan scan { get; set; }
    public new EMethodScanMode scanMode { get; set; } = EMethodScanMode.DMrm;
}


public class MrmComponent
{
    public string? id { get; set; }
    public string? name { get; set; }
    public double retentionTime { get; set; }
    public double windowWidth { get; set; }
    public MrmComponentScan[] scans { get; set; }
    public EIonizationPolarityCode polarity { get; set; } = EIonizationPolarityCode.Positive;
}

public class MrmComponentScan
{
    public string? id { get; set; }
    public double massQ1 { get; set; }
    public double massQ2 { get; set; }
    public double collisionEnergy { get; set; }
}

public class MrmScan
{
    public MrmComponent[] components { get; set; }
    public bool isCatodeOn { get; set; }
    public double emissionCurrent { get; set; }
    public double detectorGain { get; set; }
}

public static class MethodConverter
{
    /// <summary>
    /// Overwrites the shared fields of m in place and returns that same instance. Analysis time
    /// source, ionization type and scan mode are fixed values, not read from mp, and ci and the
    /// subclass data are left as they were.
    /// </summary>
    public static Model.MSD.Method ToMethod(this MethodPacket mp, Model.MSD.Method m)
    {
        var result = m;
        result.analysisTime10us = mp.AnalysisTime10us;
        result.analysisTimeSource = Model.MSD.EMethodAnalysisTimeSource.Chromatograph;
        result.calGasFlow = mp.CalGasFlow;
        result.ccGasFlow = mp.CcGasFlow;
        result.ionSourceTemperature = mp.IonSourceTemperature;
        result.ionizationType = EIonizationTypeCode.Electron;
        result.q1Temperature = mp.Q1Temperature;
        result.q2Temperature = mp.Q2Temperature;
        result.scanFormat = (EMethodScanFormat)mp.ScanFormat;
        result.scanMode = EMethodScanMode.DMrm;
        result.transferLineTemperature = mp.TransferLineTemperature;
        return result;
    }

    /// <summary>
    /// Copies only the shared fields; ionization type, scan mode, time source and ci are not
    /// copied.
    /// </summary>
    public static void ToMethodPacket(this Method m, MethodPacket mp)
    {
        mp.AnalysisTime10us = m.analysisTime10us;
        // The byte cast drops the fraction, so a flow of 2.7 is sent as 2.
        mp.CalGasFlow = (byte)m.calGasFlow;
        mp.CcGasFlow = m.ccGasFlow;
        mp.IonSourceTemperature = m.ionSourceTemperature;
        mp.Q1Temperature = m.q1Temperature;
        mp.Q2Temperature = m.q2Temperature;
        mp.ScanFormat = (byte)m.scanFormat;
        mp.TransferLineTemperature = m.transferLineTemperature;
    }
}
