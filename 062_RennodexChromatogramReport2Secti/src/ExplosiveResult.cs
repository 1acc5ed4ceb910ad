/*
 * Holds one set of explosivity results as plain settable properties with no logic, validation or
 * computation, so whatever code fills an instance decides every value and whether the values
 * agree.
 */
namespace Rennodex.Chromatogram.Report2.Sections
{
    public class ExplosiveResult
    {
        /// <summary>
        /// Both diagram properties are strings that stay null until assigned, and nothing here
        /// checks their content.
        /// </summary>
        public string CowardDiagram { get; set; }
        public string ElicottDiagram { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        /// <summary>
        /// These flags are kept apart from DiluentGas and CalcForGases, so nothing forces a flag to
        /// match its related string.
        /// </summary>
        public bool IsDiluentGasN2 { get; set; }
        public bool IsCalcForG3 { get; set; }

        public string DiluentGas { get; set; }
        public string CalcForGases { get; set; }
        /// <summary>
        /// Every numeric property defaults to 0, so an unassigned limit, ratio or coordinate cannot
        /// be told apart from a computed zero.
        /// </summary>
        public double ComPercentExplosiveGases { get; set; }
        public double BotExposiveLimitForMixedGas { get; set; }
        public double TopExposiveLimitForMixedGas { get; set; }
        public double MiddleExposiveLimitForMixedGas { get; set; }
        public double ExcessNitrogen { get; set; }
        public double ExcessCarbonDioxide { get; set; }
        public double OxygenPercentWhenN2 { get; set; }
        public double OxygenPercentWhenCo2 { get; set; }
        public double CoordinateX { get; set; }
        public double CoordinateY { get; set; }
        public double RatioGraham { get; set; }
        public double RatioYoung { get; set; }
        public double RatioWillet { get; set; }
        public double RatioMorris { get; set; }
        public double RatioJones { get; set; }
        public double RatioCoCo2 { get; set; }
        public double RatioCh { get; set; }
        public double DesorbedHydrocarbonsIndex { get; set; }
        public double ResidualGasRelation { get; set; }
        public double EllicottPointX { get; set; }
        public double EllicottPointY { get; set; }
    }
}
