/*
 * Describes one transformer: its name and plant number, integer keys into station, place, model,
 * voltage class, capacity and oil lookups, dates held as strings, and several integer defect
 * fields.
 */
using System.ComponentModel.DataAnnotations;

namespace PlugIn.Connections
{
    public class TransformerPassportTable
    {
      
            public int Key { get; set; }
            /// <summary>
            /// StationKey and PlaceKey use the same key names as TransformerStation and
            /// TransformerPlace.
            /// </summary>
            public int StationKey { get; set; }
            public int PlaceKey { get; set; }
            public string ReportName { get; set; }
            public string TransformerName { get; set; }
            public int PlantKey { get; set; }
            public string PlantNum { get; set; }
            /// <summary>
            /// All dates here are strings, so their format is whatever the writer used.
            /// </summary>
            public string CreateDate { get; set; }
            public string BeginWorkDate { get; set; }
            public int TransformerModelKey { get; set; }
            public int VoltageClassKey { get; set; }
            public int TransformerCapacityKey { get; set; }
            public int OilTypeKey { get; set; }
            public int OilProtectionTypeKey { get; set; }
            public string NextAnalyseDate { get; set; }
            public string FrequentlyControlled { get; set; }
            /// <summary>
            /// The defect fields are plain integers and are not checked against any range in this
            /// class.
            /// </summary>
            public int KeyDefect { get; set; }
            public int ViewDefect { get; set; }
            public int MainGasDefect { get; set; }
            public int RelativeSpeedDefect { get; set; }
            public int ElaborationDefect { get; set; }
            public string Volume { get; set; }
            public int VoltageSubclassKey { get; set; }
            public int RpnTypeKey { get; set; }
     
    }
}
