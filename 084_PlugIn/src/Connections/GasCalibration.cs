/*
 * Holds one calibration point for a named gas as an X and Y double pair, linked to an analysis
 * record through AnalysPassportTableKey.
 */
using System.ComponentModel.DataAnnotations;

namespace PlugIn.Connections
{
    public class GasCalibration
    {      
            public int Key { get; set; }
            public int AnalysPassportTableKey { get; set; }
            public string GasName { get; set; }
            public double X { get; set; }
            public double Y { get; set; }
            public string Athers { get; set; }     
        
    }
}
