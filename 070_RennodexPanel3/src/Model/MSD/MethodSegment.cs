/*
 * Serializable shapes for a method: segments with a scan type, timing, cathode, emission and
 * detector settings and an array of scans. Each scan has two min/max mass ranges, a duration,
 * collision energy, a SIM flag and a tune key.
 */
namespace Rennodex.Panel3.Model.MSD;

public class MethodSegment
{
    public ScanType scanType { get; set; }  
    public uint beginTime10us { get; set; } 
    public bool isCatodeOn { get; set; } 
    public byte scanQ { get; set; }
    public double emissionCurrent { get; set; } 
    public double detectorGain { get; set; }
    public MethodScan[] scansget { get; set; } 
}

public class MethodScan
{
    /// <summary>
    /// Range resolves to the class declared below, not System.Range, inside this namespace.
    /// </summary>
    public Range massesQ1 { get; set; } 
    public Range massesQ2 { get; set; } 
    public uint duration10us { get; set; }
    public double collisionEnergy { get; set; } 
    public bool isSim { get; set; } 
    public string? tuneKey { get; set; }
}

public class Range
{
    public double min { get; set; } 
    public double max { get; set; }
}
