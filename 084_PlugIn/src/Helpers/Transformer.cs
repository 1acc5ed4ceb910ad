/*
 * Holds the passport values of one transformer or bushing, with its defect keys and analysis
 * dates. Only NextAnalyseDate and Color raise PropertyChanged through the base class, so a bound
 * view refreshes on changes to those two alone; every other property is a plain auto-property
 * whose new value shows only when the view reads it again.
 */
using System;

namespace PlugIn.Helpers
{
    /// <summary>
    /// Passport of one piece of equipment (transformer or bushing) as read from
    /// TransformerPassportTable with its lookup names.
    /// </summary>
    public class Transformer : BasePropertyChanged
    {
        private string _color;
        private DateTime _nextAnalyseDate;

        public int Key { get; set; }
        public string Station { get; set; }
        public string Place { get; set; }
        public string TransformerName { get; set; }
        public string ReportName { get; set; }
        public string VoltageClass { get; set; }
        public string VoltageSubclass { get; set; }
        public string OilProtectionType { get; set; }
        public string TransformerModel { get; set; }
        public string TransformerCapacity { get; set; }
        public string OilType { get; set; }
        public string Plant { get; set; }
        public string PlantNum { get; set; }
        public string RpnType { get; set; }
        public string Volume { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime BeginWorkDate { get; set; }
        public DateTime MaxAnalyseDate { get; set; }
        public int AnalysCount { get; set; }
        public DeviceType DeviceType { get; set; }
        /// <summary>
        /// Defect keys are kept as integers; the matching names are carried separately, as in
        /// Defect.
        /// </summary>
        public int KeyDefect { get; set; }
        public int ViewDefect { get; set; }
        public int MainGasDefect { get; set; }
        public int RelativeSpeedDefect { get; set; }
        public int ElaborationDefect { get; set; }

        public DateTime NextAnalyseDate
        {
            get { return _nextAnalyseDate; }
            // The field is set before notifying, so handlers that read the property see the new
            // value; there is no equality check, so assigning the same date still raises the
            // event.
            set { _nextAnalyseDate = value; OnPropertyChanged("NextAnalyseDate"); }
        }

        /// <summary>
        /// "Red" for equipment out of norm, "Black" otherwise (column FrequentlyControlled).
        /// </summary>
        public string Color
        {
            get { return _color; }
            set { _color = value; OnPropertyChanged("Color"); }
        }
    }
}
