/*
 * One analysis record held as plain auto-properties. Dates, temperatures and volumes are kept as
 * strings and not parsed here. Only IsChecked raises PropertyChanged, so changes to the other
 * properties are not announced to bindings.
 */
using PlugIn.Helpers;

namespace PlugIn
{
    /// <summary>
    /// One sampling and lab analysis of a transformer's oil with its gases (AnalysPassportTable).
    /// </summary>
    public class Analyse : BasePropertyChanged
    {
        private bool _isChecked;

        public int Key { get; set; }
        public string SamplingDate { get; set; }
        public string SamplingPlace { get; set; }
        public string SamplingOperator { get; set; }
        public string SamplingReason { get; set; }
        public string ChargeInSampling { get; set; }
        public string OilTemperature { get; set; }
        public string AnalyseDate { get; set; }
        public string AnalyseOperator { get; set; }
        public string OperatorAnalysis { get; set; }
        public string ChromName { get; set; }
        /// <summary>
        /// This and the other Element properties have no initializer, so each stays null until it
        /// is assigned.
        /// </summary>
        public Element H2 { get; set; }
        public Element CH4 { get; set; }
        public Element C2H2 { get; set; }
        public Element C2H4 { get; set; }
        public Element C2H6 { get; set; }
        public Element CO { get; set; }
        public Element CO2 { get; set; }
        public Element O2 { get; set; }
        public Element N2 { get; set; }
        public Element H2O { get; set; }
        public Element Ionol { get; set; }
        public string Volume { get; set; }
        public string CC { get; set; }
        public string DD { get; set; }
        public string VOil { get; set; }
        public string VGas { get; set; }
        public string DOil { get; set; }
        public string DGas { get; set; }
        public string DChrom { get; set; }
        public bool Buble { get; set; }
        public bool FreeGas { get; set; }
        public string FactorIncrease { get; set; }
        public string FactorDecrease { get; set; }
        public bool IsVerified { get; set; }

        /// <summary>
        /// Marks the analysis as used by the calculations.
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            // The notification is raised on every set, even when the value does not change; the
            // property name is a string literal, so renaming the property needs this string
            // changed too.
            set { _isChecked = value; OnPropertyChanged("IsChecked"); }
        }
    }
}
