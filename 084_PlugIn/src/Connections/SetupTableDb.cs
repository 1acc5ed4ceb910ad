/*
 * Holds one row of gas limit settings tied to a voltage class, with a single double limit per
 * component plus Plen and Free variants, some of them split by Before and After suffixes.
 */
using System.ComponentModel.DataAnnotations;


namespace PlugIn.Connections
{
    public class SetupTableDb
    {
     
            public int Key { get; set; }
            /// <summary>
            /// Uses the same key name as VoltageClassDb.VoltageClassKey, which is how a settings
            /// row lines up with a voltage class.
            /// </summary>
            public int VoltageClassKey { get; set; }
            /// <summary>
            /// MultipleCo2 is a flag kept beside the CO and CO2 Plen and Free limits that follow
            /// it.
            /// </summary>
            public bool MultipleCo2 { get; set; }
            public int Guarantee { get; set; }
            public double MCoPlen { get; set; }
            public double MCoFree { get; set; }
            public double MCo2PlenBefore10 { get; set; }
            public double MCo2FreeBefore10 { get; set; }
            public double MCo2PlenAfter10 { get; set; }
            public double MCo2FreeAfter10 { get; set; }
            /// <summary>
            /// Single limits, one per component, stored as doubles with no range check in this
            /// class.
            /// </summary>
            public double H2 { get; set; }
            public double Ch4 { get; set; }
            public double C2H2 { get; set; }
            public double C2H4 { get; set; }
            public double C2H6 { get; set; }
            public double CO { get; set; }
            public double Co2 { get; set; }
            public double ECxHy { get; set; }
            public double O2 { get; set; }
            public double N2 { get; set; }
            public double H2O { get; set; }
            public double Ionol { get; set; }
            /// <summary>
            /// Flag placed before the H2, CH4 and ECxHy groups, each of which holds four values:
            /// Plen and Free, each with a Before5 and an After5 variant.
            /// </summary>
            public bool Multiple { get; set; }          
            public double H2PlenBefore5 { get; set; }
            public double H2FreeBefore5 { get; set; }
            public double H2PlenAfter5 { get; set; }
            public double H2FreeAfter5 { get; set; }
            public double CH4PlenBefore5 { get; set; }
            public double CH4FreeBefore5 { get; set; }
            public double CH4PlenAfter5 { get; set; }
            public double CH4FreeAfter5 { get; set; }
            public double ECxHyPlenBefore5 { get; set; }
            public double ECxHyFreeBefore5 { get; set; }
            public double ECxHyPlenAfter5 { get; set; }
            public double ECxHyFreeAfter5 { get; set; } 
            /// <summary>
            /// The remaining hydrocarbons have only a Plen and a Free value, with no Before or
            /// After split.
            /// </summary>
            public double C2H2Plen { get; set; }
            public double C2H2Free { get; set; }
            public double C2H4Plen { get; set; }
            public double C2H4Free { get; set; }
            public double C2H6Plen { get; set; }
            public double C2H6Free { get; set; }
    
    }
}
