/*
 * Holds the data that the GOST 34723-2021 sulfur calculation and its report pass around. This
 * covers a result object per compound or peak pair, calibration coefficients with the points
 * behind them, per-chromatogram discrepancy and report rows, signal-to-noise holders and the
 * calibrated range. All of them are plain property bags with public setters and no defaults, so
 * list properties stay null until the filling code assigns them. Only PointD computes anything: a
 * least-squares straight line over paired x and y lists.
 */
using System.Collections.Generic;
using System.Linq;
using Rennodex.Analytic31.Combine.Base;
using Rennodex.Chromatogram.Model;
using Rennodex.Chromatogram.Model.Helpers;
using Rennodex.ReportHelper;

namespace Rennodex.Analytic31.Combine.Calculations
{
    /// <summary>A sulfur compound (or a pair of peaks) of the GOST 34723-2021 calculation with its results.</summary>
    public class PeakObject
    {
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public string Formula { get; set; }
        /// <summary>
        /// These are two separate collections: PeaksWrappers holds lists of peaks, while
        /// PeaksWrappers2 is one flat list. Nothing in this class keeps them consistent, so code
        /// that fills one cannot assume the other is set.
        /// </summary>
        public List<List<PeakWrapper>> PeaksWrappers { get; set; }
        public List<PeakWrapper> PeaksWrappers2 { get; set; }
        public bool IsSulfur { get; set; }
        public bool IsMercaptan { get; set; }
        public bool IsThiol { get; set; }
        public bool InHandBook { get; set; }
        public bool InTable1 { get; set; }
        public bool IsClone { get; set; }
        public bool needClone { get; set; }
        public bool artificial { get; set; }
        public bool ConcLessThan1 { get; set; }
        public bool ConcMoreThan50 { get; set; }
        public bool PassportOrGradAcceptabilityError { get; set; }
        public bool noMercSUncert { get; set; }
        public bool noTotalSUncert { get; set; }
        public string noNoiseChromMessage { get; set; }
        public string Acceptability { get; set; }
        public double MolarMassSulfar { get; set; }
        public double K { get; set; }
        public double Kmid { get; set; }
        public List<double> Koeffs { get; set; }
        /// <summary>
        /// Conc, Cmin, Cmid and Cmax are independent doubles. Nothing here orders them, so Cmin ≤
        /// Cmid ≤ Cmax holds only if the filling code makes it so.
        /// </summary>
        public double Conc { get; set; }
        public double Cmin { get; set; }
        public double Cmid { get; set; }
        public double Cmax { get; set; }
        public double CmidMerc { get; set; }
        public double CommonSulfar { get; set; }
        public DeltaValueRounded CommonMercaptanSulfur123 { get; set; }
        public double Rc { get; set; }
        public double Rlim { get; set; }
        public double Resolution { get; set; }
        public double Urel { get; set; }
        public double Uabs { get; set; }
        public double sUrel { get; set; }
        public double sUabs { get; set; }
        public double sUrelM { get; set; }
        public double sUabsM { get; set; }
        /// <summary>
        /// These are three-level nested lists with no keys. Meaning rests on position at each
        /// level, so the code that writes them and the code that reads them must use the same index
        /// order. PeakWrapper2Values carries the same pair.
        /// </summary>
        public List<List<List<double>>> MetrologicalChMassConcTemp { get; set; }
        public List<List<List<double>>> MetrologicalChUoTemp { get; set; }
    }

    /// <summary>Calibration (gradation) coefficients of a component with the points they are fitted to.</summary>
    public class GradKoeffsWrapper
    {
        public string Name { get; set; }
        public bool DetectorsAreNotEqual { get; set; }
        public bool DetectorsAreAllLinear { get; set; }
        public List<string> Equation { get; set; }
        public List<double> Koeffs { get; set; }
        /// <summary>
        /// Each point records its chromatogram and detector as well as concentration, response and
        /// volume, so a coefficient set can be traced back to its source data.
        /// </summary>
        public List<GradKoeffsValuesWrapper> Values { get; set; }
    }

    public class GradKoeffsValuesWrapper
    {
        public string Name { get; set; }
        public string ChromId { get; set; }
        public string Detector { get; set; }
        public double Conc { get; set; }
        public double Resp { get; set; }
        public double Vol { get; set; }
    }

    /// <summary>Relative discrepancy of a component's calibration, per chromatogram.</summary>
    public class PeakWrapper2
    {
        public string Name { get; set; }
        public bool NeedShow { get; set; }
        public bool InHandBook { get; set; }
        public List<string> ConcLessList { get; set; }
        public List<PeakWrapper2Values> Values { get; set; }
    }

    public class PeakWrapper2Values
    {
        public string Name { get; set; }
        public bool IsLinearDetector { get; set; }
        public bool InHandBook { get; set; }
        public double Conc { get; set; }
        public string Chrom { get; set; }
        /// <summary>
        /// This is a value type, so a row whose date was never set reads as DateTime.MinValue
        /// rather than null.
        /// </summary>
        public System.DateTime ChromDate { get; set; }
        public string ChromNum { get; set; }
        public List<double> K { get; set; }
        public double Height { get; set; }
        public double Resp { get; set; }
        public double Vol { get; set; }
        public double ValuePairRkj { get; set; }
        public double ValuePairRkjNorm { get; set; }
        /// <summary>
        /// These are three separate lists. A reader that indexes them side by side depends on the
        /// writer giving them equal lengths.
        /// </summary>
        public List<double> ConcCol { get; set; }
        public List<double> RespCol { get; set; }
        public List<double> VolCol { get; set; }
        /// <summary>Repeats of the calibration level.</summary>
        public int ConcCount { get; set; }
        public List<List<List<double>>> MetrologicalChMassConcTemp { get; set; }
        public List<List<List<double>>> MetrologicalChUoTemp { get; set; }
    }

    /// <summary>A report row of a component: its values in each chromatogram.</summary>
    public class ReportPeaksWrapper
    {
        public string Name { get; set; }
        public bool NeedShow { get; set; }
        public bool InHandBook { get; set; }
        public List<ReportPeaksWrapperInside> Values { get; set; }
    }

    public class ReportPeaksWrapperInside
    {
        public string Name { get; set; }
        public bool isLinear { get; set; }
        public bool notInRangeForLinears { get; set; }
        /// <summary>
        /// Unlike the calculation classes, a report row holds its numbers as text. Formatting and
        /// rounding therefore happen before storage, and parsing a value back depends on the
        /// culture it was written in.
        /// </summary>
        public string Conc { get; set; }
        public string Area { get; set; }
        public string Uabs { get; set; }
        public string Uotn { get; set; }
        public string Unorm { get; set; }
        public string Vol { get; set; }
        public string Acceptability { get; set; }
    }

    /// <summary>Signal-to-noise of a component and the detection limit taken from it.</summary>
    public class PeakSignalNoiseWrapper
    {
        public string Name { get; set; }
        public double SignalNoise { get; set; }
        public double CminRDI { get; set; }
        public List<PeakWrapper> Peaks { get; set; }
    }

    /// <summary>The peaks of one chromatogram for the signal-to-noise calculation.</summary>
    public class ChrSignalNoiseWrapper
    {
        public string ChromId { get; set; }
        public List<PeakWrapper> Peaks { get; set; }
    }

    /// <summary>Concentration range a component was calibrated over.</summary>
    public class PeakGradRelation
    {
        public string Name { get; set; }
        /// <summary>
        /// The range is held as two plain doubles; nothing here checks that Cmin is not above Cmax.
        /// </summary>
        public double Cmin { get; set; }
        public double Cmax { get; set; }
    }

    /// <summary>Settings of the calculation.</summary>
    public class GostP53367Settings
    {
        /// <summary>Rounding format of the report.</summary>
        public string Round { get; set; }
    }

    /// <summary>Straight line y = K·x + B.</summary>
    public class PointD
    {
        public double K { get; set; }
        public double B { get; set; }

        /// <summary>Least-squares line through the points (x[i], y[i]).</summary>
        public static PointD CalcLinear(List<double> x, List<double> y)
        {
            var coeffs = Polynomial.CalcCoeffs(x.Select((xi, i) => new CalPoint(xi, y[i], null)), PeakWeight.None, 1, false);
            // The coefficients are read lowest power first: index 0 is taken as the intercept and
            // index 1 as the slope.
            return new PointD { K = coeffs[1], B = coeffs[0] };
        }
    }
}
