/*
 * Exposes one scan's points both as whole X and Y arrays and one index at a time, along with its
 * mass bounds, start time, point count and a settable number.
 */
using System;
using Rennodex.A4MSD.Model.Utils;

namespace Rennodex.A4MSD.Data.Scans;

public interface IScan : IScanDescription
{
    int Number { get; set; }

    float SamplesPerMass { get; }
    
    float BeginTime { get; }
    
    /// <summary>
    /// Still settable, but any use is flagged as obsolete and points callers to the context history
    /// property.
    /// </summary>
    [Obsolete("Deprecated, please use Context.ContextHistory.NumScanInRun property")]
    short NumScanInClassicMode { get; set; }

    float StartMass { get; }

    float EndMass { get; }
    
    int Count { get; }
    
    public float[] ArY { get; }
    
    public float[] ArX { get; }

    float X(int i);
    
    float Y(int i);
    
    int GetIndexByLowMass(double x);

    uint Size();
}
