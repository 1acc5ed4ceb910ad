/*
 * Estimates one gas component's content and its uncertainty from calibration data (the calibration
 * polynomial factors, the calibration-set responses, and the responses of the standard gas and of
 * the sample), and checks the result against calibration ranges. The inputs are passed to the
 * constructor, SetGSO, SetES and SetOwnES, and NormalizeResponces can rescale responses in place.
 * StartCalcMethodA or StartCalcMethodB then fills XStar and SXStar, outside code sets X, and
 * ContinueCalcMethod turns these into expanded uncertainties. A component linked through
 * ComponentStandart reads fields that the standard component computes, so the standard has to be
 * calculated first. Static fields hold the settings shared by every instance, such as
 * EquallyPredef and Factor.
 */
using System;

using System.Windows.Forms;

using Rennodex.Auxiliary.Collections;
using Rennodex.IO.ProjectAccess;
using static Rennodex.IO.ProjectAccess.Injection;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;

namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2
{
    /// <summary>
    /// Holds the per-component inputs plus the intermediate regression results (basis functions,
    /// the inverted normal matrix, residual variance) that later steps and linked components read
    /// back from this object.
    /// </summary>
    public class CalcCalibrComponent : ComponentBase
    {
        /// <summary>
        /// Stores the sample responses and volumes, picks the calibration function, and keeps the
        /// extra limits _maxMinConc and _minMaxConc. Method B and the ExtraMinConc/ExtraMaxConc
        /// properties combine those limits with the GSO and calibration-set ranges.
        /// </summary>
        public CalcCalibrComponent(string name, string group, double[] responcesSample, double[] volumesSample, int function, double[] functionFactors, string[] gradSources, string[] ownGradSources, bool allEqualInGSO, bool typesEqualInGSO, bool allEqualInProbe, bool probeIsK1, bool allEqual, double maxMinConc, double minMaxConc)
            : base(name, group)
        {
            ResponcesSample = responcesSample;
            // The sample mean is cached only once, here; a null sample array leaves it at its
            // default 0.
            if (ResponcesSample != null)
            {
                _responcesSampleAvg = ResponcesSample.Summ() / ResponcesSample.Length;
            }
            _volumesSample = volumesSample;

            // Besides storing the function, this sets _baseComponentMaxPower, which decides how
            // MarkMonotonyArea and CheckMonotonyBySourceFunction treat the response axis.
            SetCalFunction(function, functionFactors, gradSources, ownGradSources);

            AllEqualInGSO = allEqualInGSO;
            TypesEqualInGSO = typesEqualInGSO;
            AllEqualInProbe = allEqualInProbe;
            ProbeIsK1 = probeIsK1;
            AllEqual = allEqual;

            _maxMinConc = maxMinConc;
            _minMaxConc = minMaxConc;
        }
        public bool AllEqualInGSO { get; private set; }
        public bool TypesEqualInGSO { get; private set; }
        public bool AllEqualInProbe { get; private set; }
        public bool ProbeIsK1 { get; private set; }
        public bool AllEqual { get; private set; }
        public bool GroupDiffM { get; internal set; }

        private void SetCalFunction(int function, double[] functionFactors, string[] gradSources, string[] ownGradSources)
        {
            Function = function;
            FunctionFactors = functionFactors;
            GradSources = gradSources;
            OwnGradSources = ownGradSources;
            _baseComponentMaxPower = PowerByFunction(function);
        }
        /// <summary>
        /// Maps a function code to the highest power of the response in the calibration polynomial.
        /// Codes 2 and 3 give 2, codes 7 and 8 give 3, and all other codes, including unknown ones,
        /// give 1, so those are handled as monotonic.
        /// </summary>
        private static int PowerByFunction(int function)
        {
            switch (function)
            {
                case 0: //линейная одночлен
                    return 1;
                case 1: //линейная двучлен
                    return 1;
                case 2: //квадратичная одночлен
                    return 2;
                case 3: //квадратичная двучлен
                    return 2;
                case 4: //экспоненциальная
                    return 1;
                case 5: //степенная
                    return 1;
                case 6: //линейаая с учетом ln(C)
                    return 1;
                case 7:
                    return 3;
                case 8:
                    return 3;
                case 9:
                    return 1;
                default:
                    return 1;
            }
        }
        /// <summary>
        /// Degree of the calibration polynomial. Below 2 the response axis is a single monotonic
        /// area; at 2 or 3 the extrema split it.
        /// </summary>
        private int _baseComponentMaxPower;

        /// <summary>
        /// Static settings shared by every instance. EquallyPredef selects between the averaged and
        /// the per-injection weighted branches of both methods, AmountPartUnits rescales the
        /// thresholds in the W checks, and a non-null OptimInjAnalyze switches CheckMethodResultB
        /// to a plain range check.
        /// </summary>
        internal static AlphaSize AlphaSize;
        internal static bool EquallyPredef;
        internal static bool EquallyFact;
        internal static ComponentList OptimInjAnalyze;
        internal static InjectionList FullInjectionList;
        internal static PartUnits AmountPartUnits;

        /// <summary>
        /// _concMin/_concMax come from SetGSO and _maxMinConc/_minMaxConc from the constructor.
        /// Method B merges them into _xl/_xu, treating 0 as an unset minimum and NaN as an unset
        /// maximum.
        /// </summary>
        private double[] _volumesGSO;
        private readonly double[] _volumesSample;
        private double _concMin, _concMax;
        private readonly double _maxMinConc;
        private readonly double _minMaxConc;

        #region Properties
        /// <summary>
        /// The ES arrays describe the calibration set. CalcSmse2 compares each concentration times
        /// its VolumesES entry with CalFunc of the matching response, so CalFunc maps a response to
        /// an amount and dividing by volume gives a concentration.
        /// </summary>
        public double[] ConcentrationsES { get; private set; }
        public double[] OwnConcentrationsES { get; private set; }
        public double[] ResponcesES { get; private set; }
        public double[] VolumesES { get; private set; }
        public double ConcentrationGSO { get; private set; }
        public double UncertPredefGSO { get; private set; }
        public double[] ResponcesGSO { get; private set; }
        public double[] ResponcesSample { get; private set; }
        public int Function { get; private set; }
        public double[] FunctionFactors { get; private set; }
        /// <summary>
        /// Range used by CheckMethodResultA. SetGSO sets it, and SetES/SetOwnES fill the minimum
        /// when it is 0 and the maximum when it is NaN.
        /// </summary>
        public double XgsoMin { get; private set; }
        public double XgsoMax { get; private set; }
        public string[] GradSources { get; private set; }
        public string[] OwnGradSources { get; private set; }

        /// <summary>
        /// Main results of the start methods: the estimated content and its standard uncertainty,
        /// absolute in method B's single-point branches and otherwise formed as XStar times a
        /// relative root-sum-of-squares.
        /// </summary>
        private double _xStar;
        private double _sxStar;
        public double SXStar { get { return _sxStar; } }
        public double XStar { get { return _xStar; } }

        /// <summary>
        /// Set from outside after the start methods. ContinueCalcMethod and the result checks use
        /// it as the final value.
        /// </summary>
        public double X { get; internal set; }

        private double _sx;
        public double SX { get { return _sx; } }

        public double SXStarSquare { get { return _sxStar * _sxStar; } }

        /// <summary>
        /// Stores the standard-gas data. It overwrites XgsoMin/XgsoMax, so it has to run before
        /// SetES/SetOwnES if the calibration-set fallback for an unset range is to survive.
        /// </summary>
        public void SetGSO(double concentationGSO, double concMin, double concMax, double uncertPredefGSO, double[] responcesGSO, double[] volumesGSO)
        {
            ConcentrationGSO = concentationGSO;
            _concMin = concMin;
            _concMax = concMax;
            XgsoMin = concMin;
            XgsoMax = concMax;
            UncertPredefGSO = uncertPredefGSO;
            ResponcesGSO = responcesGSO;
            _volumesGSO = volumesGSO;
        }
        public void SetES(double[] concentationsES, double[] responcesES, double[] volumesES, double minConc, double maxConc)
        {
            ConcentrationsES = concentationsES;
            // A 0 minimum or NaN maximum counts as unset. For example, SetGSO(..., 0, NaN, ...)
            // followed by SetES with concentrations {1, 5, 10} leaves XgsoMin = 1 and XgsoMax =
            // 10.
            if (ConcentrationsES != null && XgsoMin == 0)
            {
                XgsoMin = ConcentrationsES.Minimum();
            }
            if (ConcentrationsES != null && double.IsNaN(XgsoMax))
            {
                XgsoMax = ConcentrationsES.Maximum();
            }
            ResponcesES = responcesES;
            VolumesES = volumesES;
            // minConc/maxConc are kept as _minConcES/_maxConcES, the range method B falls back on
            // when neither the GSO nor the extra limits give one.
            _minConcES = minConc;
            _maxConcES = maxConc;
        }
        /// <summary>
        /// Same range fallback as SetES, applied to the component's own calibration concentrations.
        /// If SetES already filled the range, this call leaves it unchanged; OwnConcentrationsES
        /// also feeds CheckIfIsSingleConcLevel.
        /// </summary>
        public void SetOwnES(double[] ownConcentationsES)
        {
            OwnConcentrationsES = ownConcentationsES;
            if (OwnConcentrationsES != null && XgsoMin == 0)
            {
                XgsoMin = OwnConcentrationsES.Minimum();
            }
            if (OwnConcentrationsES != null && double.IsNaN(XgsoMax))
            {
                XgsoMax = OwnConcentrationsES.Maximum();
            }
        }
        private double _minConcES, _maxConcES;

        /// <summary>
        /// Residual variance of the calibration fit from CalcSmse2. Method B's linked branch copies
        /// it from the standard.
        /// </summary>
        private double _smse2;
        private double _responcesSampleAvg;
        public double Smse2 { get { return _smse2; } }
        public double ResponcesSampleAvg { get { return _responcesSampleAvg; } }

        /// <summary>
        /// Expanded uncertainty set by ContinueCalcMethod as Factor times SXStar.
        /// </summary>
        internal double _deltaXStar;
        public double DeltaXStar { get { return _deltaXStar; } }
        private double _uabs;
        public double Uabs { get { return _uabs; } internal set { _uabs = value; } }
        private double _uotn;
        public double Uotn { get { return _uotn; } internal set { _uotn = value; } }

        /// <summary>
        /// Degrees of freedom of the calibration fit, the number of calibration points minus the
        /// number of fitted coefficients, written by CalcSmse2.
        /// </summary>
        private int _stepeneiSvobody;
        public int StepeneiSvobody { get { return _stepeneiSvobody; } }

        private double _koefStud;
        public double KoefStud { get { return _koefStud; } }

        /// <summary>
        /// When set, this component is evaluated through the standard component's calibration and
        /// GSO results instead of its own.
        /// </summary>
        public CalcCalibrComponent ComponentStandart { get; internal set; }

        /// <summary>
        /// Square root of the relative GSO uncertainty term, set in the own-calibration branches
        /// and squared by ThirdAddPart.
        /// </summary>
        private double _thirdAddPartSqrt;
        /// <summary>
        /// Calibration-derived GSO and sample concentrations: plain averages under EquallyPredef,
        /// otherwise inverse-variance weighted means.
        /// </summary>
        private double _concentrationsGSOByCalFuncAvg;
        private double _concentrationsSampleByCalFuncAvg;
        private double _varianceGSO;
        private double _varianceSample;
        /// <summary>
        /// Basis functions of the calibration polynomial and the inverse of F transposed times F.
        /// CalcVariance needs both, so they have to be built before it is called.
        /// </summary>
        private BaseFunction[] _baseFunctions;
        private double[,] _ftfObr;
        /// <summary>
        /// Weighted sample mean and variance computed by a linked component in method A; method B's
        /// linked branch reuses them.
        /// </summary>
        private double _otnConcentrationsSampleByCalFuncAvg;
        private double _otnVarianceSample;

        /// <summary>
        /// Squared relative uncertainty of the GSO concentration.
        /// </summary>
        public double ThirdAddPart
        {
            get { return _thirdAddPartSqrt * _thirdAddPartSqrt; }
        }
        /// <summary>
        /// Relative variance of the sample estimate, that is the variance divided by the squared
        /// mean; SecondAddPart is the same for the GSO estimate. Linked components add these from
        /// their standard.
        /// </summary>
        public double FirstAddPart
        {
            get
            {
                return _varianceSample / (_concentrationsSampleByCalFuncAvg * _concentrationsSampleByCalFuncAvg);
            }
        }
        public double SecondAddPart
        {
            get
            {
                return _varianceGSO / (_concentrationsGSOByCalFuncAvg * _concentrationsGSOByCalFuncAvg);
            }
        }

        #region Методы
        #region Метод А
        /// <summary>
        /// Method A estimates XStar by scaling the calibration-derived sample value with the ratio
        /// of the certified GSO concentration to its calibration-derived value. With EquallyPredef
        /// the responses are averaged before the calibration is applied; otherwise each injection
        /// is converted on its own and the results are combined with inverse-variance weights.
        /// </summary>
        public void StartCalcMethodA()
        {
            // The linked branch reads the standard's _concentrationsGSOByCalFuncAvg, and
            // CalcVariance on the standard uses its _baseFunctions, _ftfObr and _smse2. The
            // standard's own StartCalcMethodA therefore has to have run before this.
            if (ComponentStandart != null)
            {
                if (EquallyPredef)
                {
                    // FunctionFactors[1] scales this component's mean response before it passes
                    // through the standard's calibration function.
                    double yj = FunctionFactors[1] * _responcesSampleAvg; //предполагаем одночлен
                    double xj = ComponentStandart.CalFunc(yj) / _volumesSample[0];
                    // For example, if the standard's certified GSO value is 2.0 and its
                    // calibration gives 1.9, the ratio is about 1.0526, so xj = 0.95 yields XStar
                    // of about 1.0.
                    _xStar = xj * (ComponentStandart.ConcentrationGSO / ComponentStandart._concentrationsGSOByCalFuncAvg);
                    // For standard functions 0 and 9, the relative variance adds the standard's
                    // parts and the response scatter terms RAddPart of both components. Other
                    // functions take the regression variance at yj instead.
                    if (ComponentStandart.Function == 0 || ComponentStandart.Function == 9)
                    {
                        _sxStar = _xStar * Math.Sqrt(ComponentStandart.FirstAddPart + ComponentStandart.SecondAddPart + RAddPart + ComponentStandart.RAddPart + ComponentStandart.ThirdAddPart);
                    }
                    else
                    {
                        // n is the number of sample injections, so the 1/n term in CalcVariance
                        // shrinks as injections are added.
                        double sxj_square = ComponentStandart.CalcVariance(yj, ResponcesSample.Length, _volumesSample[0]);
                        double firstAddPart = sxj_square / (xj*xj);
                        _sxStar = _xStar * Math.Sqrt(firstAddPart + ComponentStandart.SecondAddPart + ComponentStandart.ThirdAddPart);
                    }
                }
                else
                {
                    // Each injection gets its own volume and a variance computed with n = 1.
                    double[] xj = new double[ResponcesSample.Length];
                    for (int i = 0; i < xj.Length; i++)
                    {
                        xj[i] = ComponentStandart.CalFunc(FunctionFactors[1] * ResponcesSample[i]) / _volumesSample[i];
                    }
                    double[] sxj_square = new double[ResponcesSample.Length];
                    for (int i = 0; i < sxj_square.Length; i++)
                    {
                        sxj_square[i] = ComponentStandart.CalcVariance(FunctionFactors[1] * ResponcesSample[i], 1, _volumesSample[i]);
                    }
                    double sumWjSquare = 0;
                    double sumWjSquareXj = 0;
                    for (int i = 0; i < xj.Length; i++)
                    {
                        // Weights are inverse variances, the mean is the weighted mean and the
                        // variance is n over the sum of weights. For example, variances 0.01 and
                        // 0.04 give weights 100 and 25; with xj of 1.0 and 1.1 the mean is 127.5 /
                        // 125 = 1.02 and the variance is 2 / 125 = 0.016. A zero variance makes a
                        // weight infinite and the mean NaN.
                        double wjSquare = 1 / sxj_square[i];
                        sumWjSquare += wjSquare;
                        sumWjSquareXj += xj[i] * wjSquare;
                    }
                    _otnConcentrationsSampleByCalFuncAvg = sumWjSquareXj / sumWjSquare;
                    _otnVarianceSample = xj.Length / sumWjSquare;
                    _xStar = (ComponentStandart.ConcentrationGSO / ComponentStandart._concentrationsGSOByCalFuncAvg) * _otnConcentrationsSampleByCalFuncAvg;
                    _sxStar = _xStar * Math.Sqrt((_otnVarianceSample / (_otnConcentrationsSampleByCalFuncAvg * _otnConcentrationsSampleByCalFuncAvg)) + ComponentStandart.SecondAddPart + ComponentStandart.ThirdAddPart);
                }
            }
            else
            {
                // These arrays are filled only in the non-equal branch, which is also the only
                // branch that reads them.
                double[] concGSO = null;
                double[] concSample = null;
                if (EquallyPredef)
                {
                    // Under EquallyPredef the first volume is taken to represent all injections,
                    // so the mean response is converted once and divided by it.
                    _concentrationsGSOByCalFuncAvg = CalFunc(ResponcesGSO.Summ() / ResponcesGSO.Length) / _volumesGSO[0];
                    _concentrationsSampleByCalFuncAvg = CalFunc(ResponcesSample.Summ() / ResponcesSample.Length) / _volumesSample[0];
                }
                else
                {
                    concGSO = new double[ResponcesGSO.Length];
                    for (int i = 0; i < concGSO.Length; i++)
                    {
                        concGSO[i] = CalFunc(ResponcesGSO[i]) / _volumesGSO[i];
                    }
                    concSample = new double[ResponcesSample.Length];
                    for (int i = 0; i < concSample.Length; i++)
                    {
                        concSample[i] = CalFunc(ResponcesSample[i]) / _volumesSample[i];
                    }
                }
                // Residual variance first, then the basis, then the design matrix F: one row per
                // calibration response and one column per basis function. Its normal matrix is
                // inverted for later leverage terms.
                _smse2 = CalcSmse2();
                _baseFunctions = CalcFi();
                double[,] F = new double[ResponcesES.Length, _baseFunctions.Length];
                for (int i = 0; i < ResponcesES.Length; i++)
                {
                    for (int j = 0; j < _baseFunctions.Length; j++)
                    {
                        F[i, j] = _baseFunctions[j](ResponcesES[i]);
                    }
                }
                double[,] FT = F.Transp();
                double[,] M = FT.Mult(F);
                _ftfObr = M.Invert();
                if (EquallyPredef)
                {
                    // For example, a certified GSO value of 5 with 4.8 from the calibration and a
                    // sample value of 2.4 gives XStar = 5 / 4.8 × 2.4 = 2.5.
                    _xStar = ConcentrationGSO / _concentrationsGSOByCalFuncAvg * _concentrationsSampleByCalFuncAvg;
                    double respAvg = ResponcesGSO.Summ() / ResponcesGSO.Length;
                    // Variance of the calibration-derived mean at the mean response, with n equal
                    // to the number of injections.
                    _varianceGSO = CalcVariance(respAvg, ResponcesGSO.Length, _volumesGSO[0]);
                    _varianceSample = CalcVariance(_responcesSampleAvg, ResponcesSample.Length, _volumesSample[0]);
                }
                else
                {
                    // Per-injection variances, weighted in the same way as in the linked branch,
                    // first for the GSO and then for the sample.
                    double[] sxGSO_square = new double[concGSO.Length];
                    for (int i = 0; i < sxGSO_square.Length; i++)
                    {
                        sxGSO_square[i] = CalcVariance(ResponcesGSO[i], 1, _volumesGSO[i]);
                    }
                    double[] sxSample_square = new double[concSample.Length];
                    for (int i = 0; i < sxSample_square.Length; i++)
                    {
                        sxSample_square[i] = CalcVariance(ResponcesSample[i], 1, _volumesSample[i]);
                    }
                    double sumWjSquare = 0;
                    double sumWjSquareXj = 0;
                    for (int i = 0; i < concGSO.Length; i++)
                    {
                        double wjSquare = 1 / sxGSO_square[i];
                        sumWjSquare += wjSquare;
                        sumWjSquareXj += concGSO[i] * wjSquare;
                    }
                    _concentrationsGSOByCalFuncAvg = sumWjSquareXj / sumWjSquare;
                    _varianceGSO = concGSO.Length / sumWjSquare;
                    // The accumulators are reset so the sample mean does not include the GSO
                    // weights.
                    sumWjSquare = 0;
                    sumWjSquareXj = 0;
                    for (int i = 0; i < concSample.Length; i++)
                    {
                        double wjSquare = 1 / sxSample_square[i];
                        sumWjSquare += wjSquare;
                        sumWjSquareXj += concSample[i] * wjSquare;
                    }
                    _concentrationsSampleByCalFuncAvg = sumWjSquareXj / sumWjSquare;
                    _varianceSample = concSample.Length / sumWjSquare;
                    _xStar = ConcentrationGSO / _concentrationsGSOByCalFuncAvg * _concentrationsSampleByCalFuncAvg;
                }
                // The predefined GSO uncertainty is divided by the Student coefficient and then by
                // the GSO concentration, giving the relative term that ThirdAddPart squares.
                double UGSOs = UncertPredefGSO / StudKoef(1001);//бесконечность
                _thirdAddPartSqrt = UGSOs / ConcentrationGSO;
                // The relative uncertainty is the root sum of the sample, GSO and certified-value
                // terms, scaled by XStar. For example, terms of 0.0001, 0.000025 and 0.000004 give
                // a root of about 0.01136, or 0.0284 for XStar = 2.5.
                _sxStar = _xStar * Math.Sqrt(_varianceSample / (_concentrationsSampleByCalFuncAvg * _concentrationsSampleByCalFuncAvg) +
                    _varianceGSO / (_concentrationsGSOByCalFuncAvg * _concentrationsGSOByCalFuncAvg) + _thirdAddPartSqrt * _thirdAddPartSqrt);
            }
        }

        /// <summary>
        /// Variance of a concentration read from the calibration at response resp: smse² × (1/n +
        /// Pj) / V², where Pj = fᵀ(FᵀF)⁻¹f is the leverage of the basis vector f. For example,
        /// smse² = 0.04, n = 2, Pj = 0.1 and V = 2 give 0.04 × 0.6 / 4 = 0.006.
        /// </summary>
        private double CalcVariance(double resp, int length, double volume)
        {
            double[,] F = new double[_baseFunctions.Length, 1];
            double[,] FTStart = new double[1, _baseFunctions.Length];
            // F has one column, so its Length equals the number of basis functions; the same
            // values fill the row vector.
            for (int i = 0; i < F.Length; i++)
            {
                double tmp = _baseFunctions[i](resp);
                F[i, 0] = tmp;
                FTStart[0, i] = tmp;
            }
            double Pj = FTStart.Mult(_ftfObr).Mult(F)[0, 0];
            return _smse2 * (1.0 / length + Pj) / (volume * volume);
        }
        #endregion Метод А

        /// <summary>
        /// NaN marks the value as not yet computed; RAddPart computes it on first read, and a NaN
        /// result is computed again on the next read.
        /// </summary>
        private double _rAddPart = double.NaN;

        public double RAddPart
        {
            get
            {
                if (double.IsNaN(_rAddPart))
                {
                    CalcRAddPart();
                }
                return _rAddPart;
            }
        }
        /// <summary>
        /// Sample variance of the sample responses, with n − 1 in the denominator, divided by the
        /// squared mean, giving a squared relative standard deviation. For example, responses 99
        /// and 101 give 2 / 1 / 10000 = 0.0002. A single response sets ZeroDivision, and 0/0 then
        /// makes the value NaN.
        /// </summary>
        private void CalcRAddPart()
        {
            double sum = 0;
            if (ResponcesSample.Length > 0)
            {
                foreach (double resp in ResponcesSample)
                {
                    double tmp = ((double)resp - _responcesSampleAvg);
                    sum += tmp * tmp;

                }
                if (ResponcesSample.Length == 1)
                {
                    ZeroDivision = true;
                }
                sum /= (ResponcesSample.Length - 1);
            }
            _rAddPart = sum / (_responcesSampleAvg * _responcesSampleAvg);
        }

        public bool ZeroDivision { get; private set; }

        #region Методы A, B расчет базисных функций
        /// <summary>
        /// Basis functions are plain powers of the response; CalcFi picks the ones matching the
        /// terms CalFunc evaluates.
        /// </summary>
        private delegate double BaseFunction(double x);

        private static double ZeroPower(double x)
        {
            return 1.0;
        }
        private static double FirstPower(double x)
        {
            return x;
        }
        private static double SecondPower(double x)
        {
            return x * x;
        }
        private static double ThirdPower(double x)
        {
            return x * x * x;
        }
        /// <summary>
        /// Builds the basis for the least-squares normal matrix, one function per fitted
        /// coefficient. For example, code 2 has the terms x and x² and no constant.
        /// </summary>
        private BaseFunction[] CalcFi()
        {
            BaseFunction[] f;
            switch (Function)
            {
                case 0:
                    f = new BaseFunction[1];
                    f[0] = FirstPower;
                    break;
                case 1:
                    f = new BaseFunction[2];
                    f[0] = ZeroPower;
                    f[1] = FirstPower;
                    break;
                case 2:
                    f = new BaseFunction[2];
                    f[0] = FirstPower;
                    f[1] = SecondPower;
                    break;
                case 3:
                    f = new BaseFunction[3];
                    f[0] = ZeroPower;
                    f[1] = FirstPower;
                    f[2] = SecondPower;
                    break;
                case 4:
                    f = new BaseFunction[1];
                    f[0] = FirstPower;
                    break;
                case 5:
                    f = new BaseFunction[1];
                    f[0] = FirstPower;
                    break;
                case 6:
                    f = new BaseFunction[1];
                    f[0] = FirstPower;
                    break;
                case 7:
                    f = new BaseFunction[3];
                    f[0] = FirstPower;
                    f[1] = SecondPower;
                    f[2] = ThirdPower;
                    break;
                case 8:
                    f = new BaseFunction[4];
                    f[0] = ZeroPower;
                    f[1] = FirstPower;
                    f[2] = SecondPower;
                    f[3] = ThirdPower;
                    break;
                case 9:
                    f = new BaseFunction[1];
                    f[0] = FirstPower;
                    break;
                default:
                    // Unknown codes take the basis from the non-NaN factors: trailing NaNs are
                    // trimmed and a NaN constant is dropped. For example, {NaN, 2, 0.1, NaN} trims
                    // to length 3, drops the constant to 2, and yields {x, x²}.
                    int length = FunctionFactors.Length;
                    while (double.IsNaN(FunctionFactors[length - 1]))
                    {
                        length--;
                    }
                    if (double.IsNaN(FunctionFactors[0]))
                    {
                        length--;
                    }
                    f = new BaseFunction[length];
                    int ind = 0;
                    for (int i = 0; i < FunctionFactors.Length; i++)
                    {
                        if (!double.IsNaN(FunctionFactors[i]))
                        {
                            switch(i)
                            {
                                case 0:
                                    f[ind] = ZeroPower;
                                    break;
                                case 1:
                                    f[ind] = FirstPower;
                                    break;
                                case 2:
                                    f[ind] = SecondPower;
                                    break;
                                case 3:
                                    f[ind] = ThirdPower;
                                    break;
                            }
                            ind++;
                        }
                    }
                    break;
            }
            return f;
        }
        /// <summary>
        /// Residual variance of the calibration: the sum of squared differences between the amount
        /// (concentration times volume) and CalFunc of the response, divided by the degrees of
        /// freedom. A null calibration set returns NaN and leaves the degrees of freedom unchanged.
        /// </summary>
        private double CalcSmse2()
        {
            if (ResponcesES == null)
            {
                return double.NaN;
            }
            double sumA = 0;
            for (int i = 0; i < ResponcesES.Length; i++)
            {
                double resp = ResponcesES[i];
                double difA = ConcentrationsES[i] * VolumesES[i] - CalFunc(resp);
                sumA += difA * difA;
            }
            // N is the number of fitted coefficients per function code; unknown codes count the
            // non-NaN factors with the same trimming as CalcFi.
            int N;
            switch (Function)
            {
                case 0:
                    N = 1;
                    break;
                case 1:
                    N = 2;
                    break;
                case 2:
                    N = 2;
                    break;
                case 3:
                    N = 3;
                    break;
                case 4:
                    N = 2;
                    break;
                case 5:
                    N = 1;
                    break;
                case 6:
                    N = 1;
                    break;
                case 7:
                    N = 3;
                    break;
                case 8:
                    N = 4;
                    break;
                case 9:
                    N = 1;
                    break;
                default:
                    N = FunctionFactors.Length;
                    while (double.IsNaN(FunctionFactors[N - 1]))
                    {
                        N--;
                    }
                    if (double.IsNaN(FunctionFactors[0]))
                    {
                        N--;
                    }
                    break;
            }
            // For example, 5 calibration points with code 3 (N = 3) give 2 degrees of freedom, so
            // a squared sum of 0.008 gives 0.004. Too few points set TooLittleCalibr and give NaN.
            _stepeneiSvobody = ResponcesES.Length - N;
            if (_stepeneiSvobody <= 0)
            {
                TooLittleCalibr = true;
                return double.NaN;
            }
            return sumA / _stepeneiSvobody;
        }

        public bool TooLittleCalibr { get; private set; }

        /// <summary>
        /// Evaluates the calibration function at response d, with FunctionFactors indexed by power:
        /// [0] constant, [1] linear, [2] square, [3] cube. For example, code 3 with {0.1, 2, 0.01}
        /// at d = 10 gives 1 + 20 + 0.1 = 21.1; code 4 returns 10 raised to a1·d + a0.
        /// </summary>
        internal double CalFunc(double d)
        {
            switch (Function)
            {
                case 0:
                    return FunctionFactors[1] * d;
                case 1:
                    return FunctionFactors[1] * d + FunctionFactors[0];
                case 2:
                    return FunctionFactors[2] * d * d + FunctionFactors[1] * d;
                case 3:
                    return FunctionFactors[2] * d * d + FunctionFactors[1] * d + FunctionFactors[0];
                case 4:
                    return Math.Pow(10, FunctionFactors[1] * d + FunctionFactors[0]);
                case 5:
                    return FunctionFactors[1] * d;
                case 6:
                    return FunctionFactors[1] * d;
                case 7:
                    return FunctionFactors[3] * d * d * d + FunctionFactors[2] * d * d + FunctionFactors[1] * d;
                case 8:
                    return FunctionFactors[3] * d * d * d + FunctionFactors[2] * d * d + FunctionFactors[1] * d + FunctionFactors[0];
                case 9:
                    return FunctionFactors[1] * d;
                default:
                    // Unknown codes sum every non-NaN factor times d to its index.
                    double ret = 0;
                    for (int i = 0; i < FunctionFactors.Length; i++)
                    {
                        if (!double.IsNaN(FunctionFactors[i]))
                        {
                            ret += FunctionFactors[i] * Math.Pow(d, i);
                        }
                    }
                    return ret;
            }
        }
        #endregion Методы A, B расчет базисных функций

        /// <summary>
        /// Static multiplier turning SXStar into DeltaXStar.
        /// </summary>
        internal static double Factor;

        /// <summary>
        /// Run after X is set, this derives the uncertainty SX of the final value from SXStar, the
        /// passed sum and full, then expands it with the Student coefficient. For example, full =
        /// 100, XStar = 10, SXStar = 0.1, sum = 1 and X = 10 give sqrt((0.8 × 0.01 + 0.01) / 100) ×
        /// 10 ≈ 0.134.
        /// </summary>
        public void ContinueCalcMethod(double sumOfSquareSXStar, int full)
        {
            _deltaXStar = Factor * _sxStar;
            if (double.IsInfinity(_deltaXStar))
            {
                _deltaXStar = double.NaN;
            }
            _sx = X * Math.Sqrt((((full - 2 * _xStar) / (_xStar * _xStar)) * (_sxStar * _sxStar) + sumOfSquareSXStar / full) / full);
            // Linked components take the degrees of freedom of the standard's calibration, since
            // only the standard ran CalcSmse2 on its calibration set.
            int stepeni = ComponentStandart == null ? _stepeneiSvobody : ComponentStandart._stepeneiSvobody;
            // A failed lookup with zero or negative degrees of freedom gives a NaN coefficient;
            // any other failure is rethrown.
            try
            {
                _koefStud = StudKoef(stepeni);
            }
            catch (Exception ex)
            {
                if (stepeni <= 0)
                {
                    _koefStud = double.NaN;
                }
                else
                {
                    throw ex;
                }
            }
            // For example, a coefficient of 2.78 and SX = 0.134 give Uabs ≈ 0.372, and with X = 10
            // Uotn ≈ 3.72 percent. Infinite values become NaN.
            _uabs = _koefStud * _sx;
            if (double.IsInfinity(_uabs))
            {
                _uabs = double.NaN;
            }
            _uotn = _uabs / X * 100;
        }
        #endregion Методы
        #endregion Properties
        /// <summary>
        /// Warns when X lies outside the range [XgsoMin, XgsoMax]; a range collapsed to one point
        /// is not checked. With a NaN maximum only the lower bound can trigger.
        /// </summary>
        public void CheckMethodResultA()
        {
            if (XgsoMin != XgsoMax && (X < XgsoMin || X > XgsoMax))
            {
                System.Windows.Forms.MessageBox.Show(string.Format("Для компонента {0} значение молярной доли за пределами градуировочных стандартов", Name));
            }
        }
        public void CheckMethodResultBW()
        {
            // Runs only when the own or the standard's calibration set has a single concentration
            // level. _manyLevels is set by StartCalcMethodB's own branch, so that has to run
            // first.
            if ((ComponentStandart == null && !_manyLevels) || (ComponentStandart != null && !ComponentStandart._manyLevels))
            {
                // Band limits on X; in mg_per_m3 units every limit is divided by 100. Below the
                // first limit no check is made.
                double[] vals = new double[] { 0.001, 0.1, 1, 10, 50 };
                if (AmountPartUnits == PartUnits.mg_per_m3)
                {
                    for (int i = 0; i < vals.Length; i++)
                    {
                        vals[i] /= 100;
                    }
                }
                if (X < vals[0])
                {
                    return;
                }
                // Relative deviation of the GSO concentration from X, compared with the band's
                // allowed range. For example, X = 5 falls in the band up to 10 (±0.1), so a GSO of
                // 5.6 gives 0.12 and sets beyondW.
                double deltaReal = (ConcentrationGSO - X) / X;

                double lower;
                double upper;

                if (X <= vals[1])
                {
                    upper = 1;
                    lower = -0.5;
                }
                else if (X <= vals[2])
                {
                    upper = 0.5;
                    lower = -upper;
                }
                else if (X <= vals[3])
                {
                    upper = 0.1;
                    lower = -upper;
                }
                else if (X <= vals[4])
                {
                    upper = 0.05;
                    lower = -upper;
                }
                else
                {
                    upper = 0.03;
                    lower = -upper;
                }
                if (deltaReal < lower || deltaReal > upper)
                {
                    beyondW = true;
                }
            }
        }
        public bool BeyondW
        {
            get
            {
                return beyondW;
            }
        }

        /// <summary>
        /// With OptimInjAnalyze set, X is checked against the range _xl.._xu from StartCalcMethodB.
        /// Otherwise only components without a standard get the same GSO-deviation table as
        /// CheckMethodResultBW, reported by a message instead of a flag.
        /// </summary>
        public void CheckMethodResultB()
        {
            if (OptimInjAnalyze != null)
            {
                if (_xl != _xu)
                {
                    if (X < _xl || X > _xu)
                    {
                        System.Windows.Forms.MessageBox.Show(string.Format("Для компонента {0} значение молярной доли за пределами градуировки", Name));
                        return;
                    }
                }
            }
            else if (ComponentStandart == null)
            {
                double [] vals = new double [] {0.001, 0.1, 1, 10, 50};
                if (AmountPartUnits == PartUnits.mg_per_m3)
                {
                    for (int i = 0; i < vals.Length; i++)
                    {
                        vals[i] /= 100;
                    }
                }
                if (X < vals[0])
                {
                    return;
                }
                double deltaReal = (ConcentrationGSO - X) / X;

                double lower;
                double upper;

                if (X <= vals[1])
                {
                    upper = 1;
                    lower = -0.5;
                }
                else if (X <= vals[2])
                {
                    upper = 0.5;
                    lower = -upper;
                }
                else if (X <= vals[3])
                {
                    upper = 0.1;
                    lower = -upper;
                }
                else if (X <= vals[4])
                {
                    upper = 0.05;
                    lower = -upper;
                }
                else
                {
                    upper = 0.03;
                    lower = -upper;
                }
                if (deltaReal < lower || deltaReal > upper)
                {
                    System.Windows.Forms.MessageBox.Show(string.Format("Для компонента {0} относительное отклонение значения молярной доли компонента в градуировочном газе от его значения в пробе за пределами допустимых по ГОСТ значений", Name));
                }
            }
        }
        /// <summary>
        /// Zero degrees of freedom give positive infinity unless the table has an entry for
        /// MeasureCount 0; the other cases go to KritValues.GetKrit, and its out values are
        /// ignored.
        /// </summary>
        private static double StudKoef(int stepeneiSvobody)
        {
            if (stepeneiSvobody == 0)
            {
                if (KritValues.StudValues.FindIndex(m => m.MeasureCount == 0) == -1)
                {
                    return double.PositiveInfinity;
                }
            }
            int temp;
            bool temp1;
            return KritValues.GetKrit(KritValues.StudValues, stepeneiSvobody, out temp, out temp1);
        }

        /// <summary>
        /// Builds a new component with other sample responses and copies of all calibration inputs,
        /// so normalising or editing the clone's arrays leaves this one unchanged.
        /// ComponentStandart is shared, not copied, and no computed results are carried over, so
        /// the clone has to be calculated again.
        /// </summary>
        public CalcCalibrComponent CloneSourceDataEscProbe(double[] anotherReesponcesSample)
        {
            double[] AnotherReesponcesSample = ArrayCopy(anotherReesponcesSample);

            CalcCalibrComponent res = new CalcCalibrComponent(Name, Group, AnotherReesponcesSample, ArrayCopy(_volumesSample), Function, ArrayCopy(FunctionFactors), ArrayCopy(GradSources), ArrayCopy(OwnGradSources), AllEqualInGSO, TypesEqualInGSO, AllEqualInProbe, ProbeIsK1, AllEqual, _maxMinConc, _minMaxConc);

            res._concMax = _concMax;
            res._concMin = _concMin;
            res.ComponentStandart = ComponentStandart;
            res.ConcentrationGSO = ConcentrationGSO;
            res.ConcentrationsES = ArrayCopy(ConcentrationsES);
            res.OwnConcentrationsES = ArrayCopy(OwnConcentrationsES);
            res.ResponcesES = ArrayCopy(ResponcesES);
            res.ResponcesGSO = ArrayCopy(ResponcesGSO);
            res._volumesGSO = ArrayCopy(_volumesGSO);
            res.UncertPredefGSO = UncertPredefGSO;
            res.VolumesES = ArrayCopy(VolumesES);
            res._minConcES = _minConcES;
            res._maxConcES = _maxConcES;
            res.XgsoMax = XgsoMax;
            res.XgsoMin = XgsoMin;

            return res;
        }

        /// <summary>
        /// Element-by-element copy of a two-dimensional array; null gives null.
        /// </summary>
        private static T[,] DoubleArrayCopy<T>(T[,] sourceAr)
        {
            if (sourceAr == null)
            {
                return null;
            }
            int l0 = sourceAr.GetLength(0);
            int l1 = sourceAr.GetLength(1);
            T[,] destAr = new T[l0, l1];
            for (int i = 0; i < l0; i++)
            {
                for (int j = 0; j < l1; j++)
                {
                    destAr[i, j] = sourceAr[i, j];
                }
            }
            return destAr;
        }

        /// <summary>
        /// Copies the array into a new one of the same length; null gives null.
        /// </summary>
        private static T[] ArrayCopy<T>(T[] sourceAr)
        {
            if (sourceAr == null)
            {
                return null;
            }
            T[] destAr = new T[sourceAr.Length];
            Array.Copy(sourceAr, destAr, destAr.Length);
            return destAr;
        }
        /// <summary>
        /// A component without a standard recomputes the flag and caches it in _isSingleConcLevel.
        /// A linked component returns the standard's cached value, which is current only after the
        /// standard's own IsSingleConcLevel was read.
        /// </summary>
        public bool IsSingleConcLevel
        {
            get
            {
                if (ComponentStandart == null)
                {
                    _isSingleConcLevel = CheckIfIsSingleConcLevel();
                    return _isSingleConcLevel;
                }
                else
                {
                    return ComponentStandart.IsSingleLevelCalced;
                }
            }
        }
        /// <summary>
        /// Follows the chain of standards to the root and returns its cached flag without
        /// recomputing it.
        /// </summary>
        public bool IsSingleLevelCalced
        {
            get
            {
                if (ComponentStandart != null)
                {
                    return ComponentStandart.IsSingleLevelCalced;
                }
                else
                {
                    return _isSingleConcLevel;
                }
            }
        }
        /// <summary>
        /// Larger of the smallest calibration concentration (own or standard's) and _maxMinConc.
        /// For example, {0.5, 2, 8} with _maxMinConc = 1 gives 1.
        /// </summary>
        public double ExtraMinConc
        {
            get
            {
                double[] concs = ComponentStandart == null ? ConcentrationsES : ComponentStandart.ConcentrationsES;
                if (concs == null)
                {
                    return _maxMinConc;
                }
                return new double[] { concs.Minimum(), _maxMinConc }.Maximum();
            }
        }
        /// <summary>
        /// Smaller of the largest calibration concentration and _minMaxConc, where a NaN limit
        /// counts as no limit. For example, {0.5, 2, 8} with NaN gives 8.
        /// </summary>
        public double ExtraMaxConc
        {
            get
            {
                double[] concs = ComponentStandart == null ? ConcentrationsES : ComponentStandart.ConcentrationsES;
                if (concs == null)
                {
                    return _minMaxConc;
                }
                return new double[] { concs.Maximum(), double.IsNaN(_minMaxConc) ? double.MaxValue : _minMaxConc }.Minimum();
            }
        }
        /// <summary>
        /// True when every own calibration concentration equals the first one; null gives false.
        /// </summary>
        private bool CheckIfIsSingleConcLevel()
        {
            if (OwnConcentrationsES == null)
            {
                return false;
            }
            double conc1 = OwnConcentrationsES[0];
            return Array.TrueForAll<double>(OwnConcentrationsES, delegate(double c) { return c == conc1; });
        }

        /// <summary>
        /// Method B adds _sbi2, a term for the calibration's nonlinearity over the working range,
        /// on top of method A's uncertainty. Linked components reuse the standard's _sbi2, XStar,
        /// ResponcesSampleAvg and Smse2, so the standard has to have run method B first.
        /// </summary>
        public void StartCalcMethodB()
        {
            if (ComponentStandart != null)
            {
                double sbj2 = ComponentStandart._sbi2;
                if (EquallyPredef)
                {
                    // Scales the standard's XStar by this component's response ratio and its
                    // factor FunctionFactors[1].
                    _xStar = FunctionFactors[1] * (_responcesSampleAvg / ComponentStandart.ResponcesSampleAvg) * ComponentStandart.XStar;
                    _smse2 = ComponentStandart.Smse2;
                    double r = ComponentStandart.ThirdAddPart;
                    int N = ComponentStandart.ResponcesGSO.Length;
                    int Ni = ResponcesSample.Length;
                    // Absolute uncertainty. The smse² term scales with (N + Ni) / (N·Ni); for
                    // example, N = 3 and Ni = 2 give 5/6 of smse².
                    _sxStar = Math.Sqrt(_smse2 * (N + Ni) / (N * Ni) + _xStar * _xStar * r + sbj2);
                }
                else
                {
                    // Method A supplies XStar and the weighted variance fields; SXStar is then
                    // rebuilt with sbj2 added as a relative term.
                    StartCalcMethodA();
                    _sxStar = _xStar * Math.Sqrt(_otnVarianceSample / (_otnConcentrationsSampleByCalFuncAvg * _otnConcentrationsSampleByCalFuncAvg) + ComponentStandart.SecondAddPart + ComponentStandart.ThirdAddPart + sbj2 / (_xStar * _xStar));
                }
            }
            else
            {
                double respAvg = ResponcesGSO.Summ() / ResponcesGSO.Length;
                _smse2 = CalcSmse2();
                // _sbi2 and _manyLevels are reset so a repeated run does not keep the previous
                // values.
                _sbi2 = 0;
                _manyLevels = false;
                double minConc = double.MaxValue;
                double maxConc = double.MinValue;
                if (ConcentrationsES != null)
                {
                    foreach (double conc in ConcentrationsES)
                    {
                        double concD = (double)conc;
                        if (concD < minConc)
                        {
                            minConc = concD;
                        }
                        if (concD > maxConc)
                        {
                            maxConc = concD;
                        }
                    }
                }
                // At least two distinct calibration concentrations count as several levels; a null
                // set counts as one.
                if (minConc != double.MaxValue && maxConc != double.MinValue && minConc != maxConc)
                {
                    _manyLevels = true;
                }
                double xl, xu;

                // Merges each pair of limits, with 0 meaning an unset minimum and NaN an unset
                // maximum: the larger minimum and the smaller maximum win. For example, _concMin
                // 0.2 with _maxMinConc 0.5 gives xl = 0.5, and _concMax NaN with _minMaxConc 20
                // gives xu = 20.
                xl = _maxMinConc == 0 ? _concMin : _concMin == 0 ? _maxMinConc : _concMin > _maxMinConc ? _concMin : _maxMinConc;
                xu = double.IsNaN(_minMaxConc) ? _concMax : double.IsNaN(_concMax) ? _minMaxConc : _concMax < _minMaxConc ? _concMax : _minMaxConc;

                // When neither limit is given, the range falls back to the SetES values, narrowed
                // to the actual calibration concentrations if there are several levels.
                if (xl == 0 && double.IsNaN(xu))
                {
                    if (!_manyLevels)
                    {
                        _xl = _minConcES;
                        _xu = _maxConcES;
                    }
                    else
                    {
                        _xl = _minConcES == 0 ? minConc : _minConcES > minConc ? _minConcES : minConc;
                        _xu = double.IsNaN(_maxConcES) ? maxConc : _maxConcES < maxConc ? _maxConcES : maxConc;
                    }
                }
                else
                {
                    _xl = xl;
                    _xu = xu;
                }

                // The derivative of the calibration polynomial at the mean GSO response, minus the
                // single-point slope, times a quarter of the range, squared. For example, a = 2, b
                // = c = 0, mean response 10, GSO 19 and a range of 0.5 to 4.5 give (0.1 × 1)² =
                // 0.01. Factors 1 to 3 are read, and NaN counts as 0.
                if (_manyLevels)
                {

                    double a = FunctionFactors[1];
                    if (double.IsNaN(a))
                    {
                        a = 0;
                    }
                    double b = FunctionFactors[2];
                    if (double.IsNaN(b))
                    {
                        b = 0;
                    }
                    double c = FunctionFactors[3];
                    if (double.IsNaN(c))
                    {
                        c = 0;
                    }
                    double dfxi = a + 2 * b * respAvg + 3 * c * respAvg * respAvg - ConcentrationGSO / respAvg;
                    double val = (_xu - _xl) / 4;
                    _sbi2 = dfxi * val;
                    _sbi2 *= _sbi2;
                }
                double UGSOs = UncertPredefGSO / StudKoef(1001);//бесконечность
                _thirdAddPartSqrt = UGSOs / ConcentrationGSO;
                if (EquallyPredef)
                {
                    // Single-point estimate: for example, a GSO of 10 at mean response 200 with a
                    // sample mean of 150 gives 7.5.
                    _xStar = ConcentrationGSO / respAvg * _responcesSampleAvg;
                    double firstElement = _xStar * _thirdAddPartSqrt;
                    int n = ResponcesGSO.Length;
                    int ni = ResponcesSample.Length;
                    // Absolute uncertainty from the calibration scatter, the certified GSO term
                    // scaled by XStar, and the nonlinearity term.
                    _sxStar = Math.Sqrt(_smse2 * (n + ni) / (n * ni) + firstElement * firstElement + _sbi2);
                }
                else
                {
                    // Method A computes the weighted averages; the squared relative terms are
                    // combined with _sbi2 divided by XStar squared.
                    StartCalcMethodA();
                    _sxStar = _xStar * Math.Sqrt(_varianceSample / (_concentrationsSampleByCalFuncAvg * _concentrationsSampleByCalFuncAvg) + _varianceGSO / (_concentrationsGSOByCalFuncAvg * _concentrationsGSOByCalFuncAvg) + _thirdAddPartSqrt * _thirdAddPartSqrt + _sbi2 / (_xStar * _xStar));
                }
            }
        }

        /// <summary>
        /// Rescales the GSO responses, then the sample responses, in place to the first injection's
        /// volume. Returns 0 on success, 1 if the responses span an extremum of the calibration
        /// curve, 2 if no unique root exists, or 3 if one of the two arrays is null while the other
        /// is not; the first nonzero code stops the process.
        /// </summary>
        public int NormalizeResponces()
        {
            MarkMonotonyArea();
            int gsoResult = Normalize(_volumesGSO, ResponcesGSO);
            if (gsoResult == 0)
            {
                return Normalize(_volumesSample, ResponcesSample);
            }
            else
            {
                return gsoResult;
            }
        }
        private int Normalize(double[] volumes, double[] responces)
        {
            if (volumes == null)
            {
                return responces == null ? 0 : 3;
            }
            else if (responces == null)
            {
                return 3;
            }
            // Empty or all-equal volumes need no rescaling and leave the responses unchanged.
            if (volumes.Length == 0)
            {
                return 0;
            }
            double volume0 = volumes[0];
            if (Array.TrueForAll<double>(volumes, delegate(double v) { return v == volume0; }))
            {
                return 0;
            }
            if (AreInOneArea == null)
            {
                MarkMonotonyArea();
            }
            double respMin = 0;
            double respMax = 0;
            // Finds which monotonic stretch of the curve holds every response; -1 means they
            // straddle an extremum, and later roots are kept only if they lie in the same stretch.
            int isInOneArea = CheckMonotonyBySourceFunction(responces, ref respMin, ref respMax);
            if (isInOneArea == -1)
            {
                return 1;
            }
            // Each later response is replaced by the response whose calibrated amount equals V0/Vi
            // times its own, found by solving CalFunc(r) − target = 0. For example, code 0 with a
            // factor of 2, a response of 50, V0 = 1 and Vi = 2 gives a target of 50 and a root of
            // 25.
            for (int i = 1; i < responces.Length; i++)
            {
                double volume = volumes[0] / volumes[i];
                double respNormal = volume * CalFunc(responces[i]);
                // Array.Copy needs FunctionFactors to hold at least four entries; a NaN constant
                // is set to 0 before the target is subtracted.
                double[] ffs = new double[4];
                Array.Copy(FunctionFactors, ffs, ffs.Length);
                if (double.IsNaN(ffs[0]))
                {
                    ffs[0] = 0;
                }
                ffs[0] -= respNormal;
                double mainRoot;
                switch (Function)
                {
                    // Linear codes, and the default, are inverted as a straight line through
                    // ffs[0] and ffs[1].
                    case 0:
                    case 1:
                    case 4:
                    case 5:
                    case 6:
                    case 9:
                        {
                            mainRoot = -ffs[0] / ffs[1];
                            break;
                        }
                    case 2:
                    case 3:
                        {
                            // A negative discriminant has no real root, zero gives the double
                            // root, and two roots are narrowed to the one in the responses'
                            // monotonic area.
                            double d = ffs[1] * ffs[1] - 4 * ffs[2] * ffs[0];
                            if (d < 0)
                            {
                                //невозможная ситуация. Продолжить по беспредметной функции
                                return 2;
                            }
                            else if (d == 0)
                            {
                                mainRoot = -ffs[1] / 2 / ffs[2];
                            }
                            else
                            {
                                d = Math.Sqrt(d);
                                double root1 = (-ffs[1] + d) / 2 / ffs[2];
                                double root2 = (-ffs[1] - d) / 2 / ffs[2];
                                bool isRoot1 = AreInOneArea(root1, root1) == isInOneArea;
                                bool isRoot2 = AreInOneArea(root2, root2) == isInOneArea;
                                if (isRoot1)
                                {
                                    if (isRoot2)
                                    {
                                        //Норма в принципе не может быть двумя точками. Продолжить по беспредметной функции
                                        return 2;
                                    }
                                    mainRoot = root1;
                                }
                                else if (isRoot2)
                                {
                                    mainRoot = root2;
                                }
                                else
                                {
                                    //невозможная ситуация. Продолжить по беспредметной функции
                                    return 2;
                                }
                            }
                            break;
                        }
                    case 7:
                    case 8:
                        {
                            // Divides through by the cubic coefficient so the equation reads r³ +
                            // ffs[2]·r² + ffs[1]·r + ffs[0] = 0, then applies the Q/R form of
                            // Cardano's method.
                            for (int j = 0; j < ffs.Length; j++)
                            {
                                ffs[j] /= ffs[3];
                            }
                            double q = (ffs[2] * ffs[2] - 3 * ffs[1]) / 9;
                            double r = (2 * ffs[2] * ffs[2] * ffs[2] - 9 * ffs[2] * ffs[1] + 27 * ffs[0]) / 54;
                            double r2 = r * r;
                            double q3 = q * q * q;
                            // R² < Q³ means three real roots, found with the trigonometric
                            // formula; exactly one of them has to lie in the responses' area.
                            if (r2 < q3)
                            {
                                if (q < 0)
                                {
                                    return 2;
                                }
                                double sqrt = Math.Sqrt(q);
                                double t = r / (q * sqrt);
                                if (Math.Abs(t) > 1)
                                {
                                    //невозможная ситуация. Продолжить по беспредметной функции
                                    return 2;
                                }
                                double tet = Math.Acos(t) / 3;
                                double root1 = -2 * sqrt * Math.Cos(tet) - ffs[2] / 3;
                                double root2 = -2 * sqrt * Math.Cos(tet + Math.PI * 2.0/ 3.0) - ffs[2] / 3;
                                double root3 = -2 * sqrt * Math.Cos(tet - Math.PI * 2.0 / 3.0) - ffs[2] / 3;
                                bool isRoot1 = AreInOneArea(root1, root1) == isInOneArea;
                                bool isRoot2 = AreInOneArea(root2, root2) == isInOneArea;
                                bool isRoot3 = AreInOneArea(root3, root3) == isInOneArea;
                                if (isRoot1)
                                {
                                    if (isRoot2)
                                    {
                                        //Норма в принципе не может быть двумя точками. Продолжить по беспредметной функции
                                        return 2;
                                    }
                                    if (isRoot3)
                                    {
                                        //Норма в принципе не может быть тремя точками. Продолжить по беспредметной функции
                                        return 2;                                        
                                    }
                                    mainRoot = root1;
                                }
                                else if (isRoot2)
                                {
                                    if (isRoot3)
                                    {
                                        //Норма в принципе не может быть двумя точками. Продолжить по беспредметной функции
                                        return 2;                                        
                                    }
                                    mainRoot = root2;
                                }
                                else if (isRoot3)
                                {
                                    mainRoot = root3;
                                }
                                else
                                {
                                    //невозможная ситуация. Продолжить по беспредметной функции
                                    return 2;
                                }
                            }
                            else
                            {
                                // Otherwise there is one real root A + B − ffs[2]/3. When A equals
                                // B a double root −A − ffs[2]/3 exists as well, and the area test
                                // has to single one out.
                                double A = -Math.Sign(r) * Math.Pow(Math.Abs(r) + Math.Sqrt(r2 - q3), 1.0 / 3.0);
                                double B = A != 0d ? q / A : 0;
                                double root1 = A + B - ffs[2] / 3;
                                if (A == B)
                                {
                                    double root2 = -A - ffs[2] / 3;
                                    bool isRoot1 = AreInOneArea(root1, root1) == isInOneArea;
                                    bool isRoot2 = AreInOneArea(root2, root2) == isInOneArea;
                                    if (isRoot1)
                                    {
                                        if (isRoot2)
                                        {
                                            //Норма в принципе не может быть двумя точками. Продолжить по беспредметной функции
                                            return 2;
                                        }
                                        mainRoot = root1;
                                    }
                                    else if (isRoot2)
                                    {
                                        mainRoot = root2;
                                    }
                                    else
                                    {
                                        //невозможная ситуация. Продолжить по беспредметной функции
                                        return 2;
                                    }
                                }
                                else
                                {
                                    bool isRoot1 = AreInOneArea(root1, root1) == isInOneArea;
                                    if (isRoot1)
                                    {
                                        mainRoot = root1;
                                    }
                                    else
                                    {
                                        //невозможная ситуация. Продолжить по беспредметной функции
                                        return 2;
                                    }
                                }
                            }
                            break;
                        }
                    default :
                        {
                            mainRoot = -ffs[0] / ffs[1];
                            break;
                        }
                }
                // Writes the root back into the caller's array; the first element is never changed
                // and serves as the reference.
                responces[i] = mainRoot;
            }
            return 0;
        }


        /// <summary>
        /// For degrees below 2, asks the area test with zeros, which yields 1 because
        /// MarkMonotonyArea set AlwaysTrue. For quadratics and cubics it fills respMin/respMax from
        /// the array and tests that span; other degrees give 1.
        /// </summary>
        public int CheckMonotonyBySourceFunction(double[] responces, ref double respMin, ref double respMax)
        {
            if (_baseComponentMaxPower < 2)
            {
                return AreInOneArea(0, 0);
            }
            respMin = responces[0];
            respMax = responces[0];
            for (int i = 1; i < responces.Length; i++)
            {
                if (responces[i] < respMin)
                {
                    respMin = responces[i];
                }
                else if (responces[i] > respMax)
                {
                    respMax = responces[i];
                }
            }
            if (_baseComponentMaxPower == 2 || _baseComponentMaxPower == 3)
            {
                return AreInOneArea(respMin, respMax);
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Returns the index of the monotonic area, from 1 up, that contains [respMin, respMax], or
        /// -1 when the span crosses an extremum.
        /// </summary>
        internal delegate int AreInOneAreaDelegate(double respMin, double respMax);


        /// <summary>
        /// Chosen by MarkMonotonyArea; it stays null until that runs.
        /// </summary>
        internal AreInOneAreaDelegate AreInOneArea { get; private set; }
        private int AlwaysTrue(double respMin, double respMax)
        {
            return 1;
        }

        /// <summary>
        /// A quadratic has one extremum, _rExtr1. For example, with the extremum at 50, responses
        /// 10 to 40 give 1, 60 to 90 give 2, and 40 to 60 give -1.
        /// </summary>
        private int For2Power(double respMin, double respMax)
        {
            if (respMax <= _rExtr1)
            {
                return 1;
            }
            else if (respMin >= _rExtr1)
            {
                return 2;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Splits the axis only at the lower extremum, for a cubic whose derivative changes sign
        /// only there.
        /// </summary>
        private int For3Power1(double respMin, double respMax)
        {
            if (respMax <= _rExtr1)
            {
                return 1;
            }
            else if (respMin >= _rExtr1)
            {
                return 2;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Three areas separated by both extrema, for a cubic whose derivative changes sign at
        /// each.
        /// </summary>
        private int For3Power2(double respMin, double respMax)
        {
            if (respMax <= _rExtr1)
            {
                return 1;
            }
            else if (respMin >= _rExtr1 && respMax <= _rExtr2)
            {
                return 2;
            }
            else if (respMin >= _rExtr2)
            {
                return 3;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Splits the axis only at the upper extremum.
        /// </summary>
        private int For3Power3(double respMin, double respMax)
        {
            if (respMax <= _rExtr2)
            {
                return 1;
            }
            else if (respMin >= _rExtr2)
            {
                return 2;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Responses where the derivative of the calibration polynomial is zero; after
        /// MarkMonotonyArea, _rExtr1 is not greater than _rExtr2.
        /// </summary>
        private double _rExtr1;
        private double _rExtr2;

        internal void MarkMonotonyArea()
        {
            if (_baseComponentMaxPower < 2)
            {
                AreInOneArea = AlwaysTrue;
            }
            else if (_baseComponentMaxPower == 2)
            {
                // The vertex of a1·x + a2·x² is at −a1 / (2·a2).
                _rExtr1 = -FunctionFactors[1] / 2 / FunctionFactors[2];
                AreInOneArea = For2Power;
            }
            else if (_baseComponentMaxPower == 3)
            {
                // The derivative 3a3·x² + 2a2·x + a1 has two distinct roots only when a2² −
                // 3·a3·a1 is positive; otherwise the cubic is monotonic and one area is enough.
                double det = FunctionFactors[2] * FunctionFactors[2] - 3 * FunctionFactors[3] * FunctionFactors[1];
                if (det <= 0)
                {
                    AreInOneArea = AlwaysTrue;
                    return;
                }
                _rExtr1 = (-FunctionFactors[2] - Math.Sqrt(det)) / (3 * FunctionFactors[3]);
                _rExtr2 = (-FunctionFactors[2] + Math.Sqrt(det)) / (3 * FunctionFactors[3]);
                if (_rExtr1 > _rExtr2)
                {
                    double temp = _rExtr1;
                    _rExtr1 = _rExtr2;
                    _rExtr2 = temp;
                }

                // Probe points: one at or left of _rExtr1 (−2·|_rExtr1|), the midpoint between the
                // extrema, and one at or right of _rExtr2 (2·|_rExtr2|).
                double point1 = (_rExtr1 > 0 ? -1 : 1) * 2 * _rExtr1;
                double point2 = _rExtr1 + (_rExtr2 - _rExtr1) / 2;
                double point3 = (_rExtr2 > 0 ? 1 : -1) * 2 * _rExtr2;

                double der1 = DerBySource(point1);
                double der2 = DerBySource(point2);
                double der3 = DerBySource(point3);

                int areInOne;

                // The derivative signs in the three stretches decide where the monotony breaks.
                // All negative or all non-negative means one area; for example, signs (+, −, +)
                // select For3Power2, (−, −, +) selects For3Power3, and (−, +, +) selects
                // For3Power1.
                if (der1 < 0)
                {
                    if (der2 < 0)
                    {
                        if (der3 < 0)
                        {
                            AreInOneArea = AlwaysTrue;
                            return;
                        }
                        else
                        {
                            areInOne = 2;
                        }
                    }
                    else if (der3 < 0)
                    {
                        areInOne = 1;
                    }
                    else
                    {
                        areInOne = 0;
                    }
                }
                else
                {
                    if (der2 < 0)
                    {
                        if (der3 < 0)
                        {
                            areInOne = 0;
                        }
                        else
                        {
                            areInOne = 1;
                        }
                    }
                    else if (der3 < 0)
                    {
                        areInOne = 2;
                    }
                    else
                    {
                        AreInOneArea = AlwaysTrue;
                        return;
                    }
                }
                if (areInOne == 0)
                {
                    AreInOneArea = For3Power1;
                }
                else if (areInOne == 1)
                {
                    AreInOneArea = For3Power2;
                }
                else if (areInOne == 2)
                {
                    AreInOneArea = For3Power3;
                }
            }
            else
            {
                AreInOneArea = AlwaysTrue;
            }
        }

        /// <summary>
        /// Derivative of the cubic part a1 + 2·a2·d + 3·a3·d², reading factors 1 to 3 directly.
        /// </summary>
        private double DerBySource(double d)
        {
            double[] ffs = FunctionFactors;
            return ffs[1] + 2 * ffs[2] * FirstPower(d) + 3 * ffs[3] * SecondPower(d);
        }

        /// <summary>
        /// beyondW is set only to true, by CheckMethodResultBW. _manyLevels, _sbi2 and _xl/_xu come
        /// from StartCalcMethodB's own branch and are read by the B checks and by linked
        /// components.
        /// </summary>
        private bool beyondW;
        protected internal bool _isSingleConcLevel;
        private bool _manyLevels;
        private double _sbi2;
        private double _xl, _xu;
    }
}
