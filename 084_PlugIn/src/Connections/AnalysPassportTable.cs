/*
 * Holds one gas analysis record for a transformer: gas readings, sampling and analysis dates, and
 * measured quantities are all strings, while the operator, reason, flag and factor fields are
 * integers.
 */
using System.ComponentModel.DataAnnotations;


namespace PlugIn.Connections
{
    public class AnalysPassportTable
    {
       
            public int AnalysPassportTableKey { get; set; }
            /// <summary>
            /// Identifies the transformer this analysis belongs to.
            /// </summary>
            public int TransformerKey { get; set; }         
            /// <summary>
            /// Gas readings are strings, so callers must parse them before doing any arithmetic,
            /// and this class does not reject an empty or non-numeric value.
            /// </summary>
            public string H2 { get; set; }
            public string CH4 { get; set; }
            public string C2H2 { get; set; }
            public string C2H4 { get; set; }
            public string C2H6 { get; set; }
            public string CO { get; set; }
            public string CO2 { get; set; }
            public string O2 { get; set; }
            public string N2 { get; set; }
            public string H2O { get; set; }      
            public string Ionol { get; set; }
            /// <summary>
            /// Dates are plain strings, so their format, and how they sort, depend on whoever
            /// writes them.
            /// </summary>
            public string SamplingDate { get; set; }
            public string SamplingPlace { get; set; }     
            /// <summary>
            /// SamplingOperatorKey and SamplingReasonKey use the same key names as SamplingOperator
            /// and SamplingReason.
            /// </summary>
            public int SamplingOperatorKey { get; set; }
            public int SamplingReasonKey { get; set; }
            public string ChargeInSampling { get; set; }
            public string OilTemperature { get; set; }
            public string AnalyseDate { get; set; }         
            public int AnalyseOperatorKey { get; set; }
            public string ChromName { get; set; }
            public string Volume { get; set; }
            public string CC { get; set; }
            public string DD { get; set; }
            public string VOil { get; set; }
            public string VGas { get; set; }
            public string DOil { get; set; }
            public string DGas { get; set; }
            public string DChrom { get; set; }
            /// <summary>
            /// These flag-like fields are ints rather than bools, so any integer value is accepted.
            /// </summary>
            public int Buble { get; set; }
            public int FreeGas { get; set; }
            public int FactorIncrease { get; set; }
            public int FactorDecrease { get; set; }
            public int IsVerified { get; set; }
            public int OperatorAnalysis { get; set; }
      
    }
}
