/*
 * Computes chromatographic results for sulfur-containing components. These include signal-to-noise
 * and detection-limit estimates, the resolution of neighbouring named peaks, calibration
 * coefficients (a mean C·V/A ratio or a log–log fit), concentrations with table-based relative
 * uncertainty, repeatability checks, summed sulfur content and report rows. The static methods
 * exchange data mainly through each PeakWrapper's Extras, keyed by Id plus a suffix constant, and
 * read the static range tables below. Order matters: GetGradKoeffsWrapper builds the wrappers that
 * CalcRegressionCoefficients fills and SulfurContainingComponents reads. CalculationUncertainties
 * must follow CalcRegressionCoefficients, whose closing call resets the uncertainty extras to NaN.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Rennodex.Analytic31.Combine.Base;
using Rennodex.Analytic31.CommonClasses;
using Rennodex.Chromatogram.Model;
using Rennodex.Chromatogram.Model.Helpers;
using Rennodex.Reference;
using Rennodex.ReportHelper;
using Rennodex.Analytic31.Gost34723_2021.Properties;

namespace Rennodex.Analytic31.Combine.Calculations
{
    /// <summary>
    /// Holds no instance state: every method is static, and results are written into the Extras and
    /// fields of the wrapper objects the caller passes in, or returned as new wrapper lists.
    /// </summary>
    public class Gost34723_2021ext
    {
        /// <summary>
        /// Prefix for most Extras keys written and read here; Gost34723Vol and Gost34723InHandbook
        /// are used as keys on their own, without this prefix.
        /// </summary>
        public const string Id = "Gost34723_2021";
        public const int Version = 1;

        /// <summary>
        /// Suffix of the per-replicate concentration computed from the calibration in
        /// SulfurContainingComponents; later read to build Cmid, Cmax and Cmin.
        /// </summary>
        private const string ConcFind = "ConcFind";

        /// <summary>
        /// Suffix under which PreliminaryWork stores a channel's Samples on each peak; GetLine and
        /// GetPartHeightWidth read it and fall back to the Samples argument when it is absent.
        /// </summary>
        private const string Samples = "Samples";

        /// <summary>
        /// Id + Volume and Gost34723Vol both receive the sample volume from
        /// GetAdditionalExtrasExpressions. CalcRegressionCoefficients first writes Gost34723Vol as
        /// a round-trip string; its closing call then replaces that string with the double.
        /// </summary>
        private const string Volume = "Volume";
        /// <summary>
        /// Set to false for every peak by CalculationUncertainties and to true only when the peak
        /// has rows in ReqMetrChMassConcNominalConst; CalcRelativeDiscrepancy reads it with default
        /// false, GetReportWrappers1 with default true.
        /// </summary>
        private const string Gost34723InHandbook = "Gost34723_2021InHandBook";

        /// <summary>
        /// Absolute uncertainty, stored by CalculationUncertainties as an F3 string and parsed back
        /// by MyConvert in GetReportWrappers1.
        /// </summary>
        private const string UncertaintyAbs = "UncertaintyAbs";
        /// <summary>
        /// Relative uncertainty as an F2 string; GetAdditionalExtrasExpressions overwrites this key
        /// with a NaN double.
        /// </summary>
        private const string UncertaintyRel = "UncertaintyRel";
        /// <summary>
        /// Normative relative uncertainty taken from the third column of
        /// ReqMetrChMassConcNominalConst.
        /// </summary>
        private const string UncertaintyNorm = "UncertaintyNorm";
        private const string Gost34723Vol = "Gost34723_2021Vol";
        /// <summary>
        /// Unformatted double of the relative uncertainty, used for rounding and the acceptability
        /// comparison in GetReportWrappers1.
        /// </summary>
        private const string UncertaintyRelFull = "UncertaintyRelFull";
        private const string InHandBook = "InHandBook";

        private const string CurrentCalcSulfur = "SulfurCalc";

        /// <summary>
        /// Molar mass extra; SulfurContainingComponents treats a present value as the component
        /// being in the handbook.
        /// </summary>
        private const string MolarMass = "MolarMass";
        /// <summary>
        /// Noise extra in channel NoiseVoltage times 1e3, written by SignalNoiseCalcFunction.
        /// </summary>
        private const string NoiseConst = "Noise";
        private const string SignalNoiseCalcConst = "SignalNoiseCalc";
        private const string NoiseIntervalConst = "NoiseIntervalConst";
        private const string CminRDiConst = "CminRDiConst";
        /// <summary>
        /// Thiol flag extra; any string other than "0" marks the component as a mercaptan in
        /// SulfurContainingComponents.
        /// </summary>
        private const string ThiolConst = "Thiol";
        /// <summary>
        /// Chemical formula extra; the count of S atoms in it weights total sulfur, and an 's' in
        /// it marks the component as sulfur-bearing.
        /// </summary>
        private const string FormulaConst = "Formula";

        #region MetrologicalChMassConc

        /// <summary>
        /// Concentration ranges [low, high] per component, keyed by a name that IsRefSynonim2
        /// compares with peak names and groups. Row i lines up with row i of MetrologicalChUoConst.
        /// A second range starts at 10.0000001, so the value 10 belongs to the first range.
        /// </summary>
        private static readonly Dictionary<string, List<List<double>>> MetrologicalChMassConcConst =
            new Dictionary<string, List<List<double>>>()
            {
                {
                    "сульфид водорода",
                    new List<List<double>>()
                    {
                        new List<double>() {1, 10},
                        new List<double>() {10.0000001, 50}
                    }
                },
                {"карбонилсульфид", new List<List<double>>() {new List<double>() {1, 50}}},
                {"метилмеркаптан", new List<List<double>>() {new List<double>() {1, 50}}},
                {"этилмеркаптан", new List<List<double>>() {new List<double>() {1, 50}}},
                {"изопропилмеркаптан", new List<List<double>>() {new List<double>() {1, 50}}},
                {"трет-бутилмеркаптан", new List<List<double>>() {new List<double>() {1, 50}}},
                {"пропилмеркаптан", new List<List<double>>() {new List<double>() {1, 50}}},
                {"изобутилмеркаптан", new List<List<double>>() {new List<double>() {1, 50}}},
                {"втор-бутилмеркаптан", new List<List<double>>() {new List<double>() {1, 50}}},
                {"бутилмеркаптан", new List<List<double>>() {new List<double>() {1, 50}}}
            };

        /// <summary>
        /// Rows [a, b] per component; within range i the relative uncertainty is a − b·C. Example:
        /// row {30, 0.2} at C = 20 gives 30 − 4 = 26, and row {30, 1.5} at C = 10 gives 15. Row
        /// {15, 15} goes negative for any C above 1, and both users then substitute 15 for the
        /// component synonymous with Resources.Gost34723HydrogenSulfide.
        /// </summary>
        private static readonly Dictionary<string, List<List<double>>> MetrologicalChUoConst =
            new Dictionary<string, List<List<double>>>()
            {
                {
                    "сульфид водорода",
                    new List<List<double>>()
                    {
                        new List<double>() {30, 1.5},
                        new List<double>() {15, 15}
                    }
                },
                {"карбонилсульфид", new List<List<double>>() {new List<double>() {30, 0.2}}},
                {"метилмеркаптан", new List<List<double>>() {new List<double>() {30, 0.2}}},
                {"этилмеркаптан", new List<List<double>>() {new List<double>() {30, 0.2}}},
                {"изопропилмеркаптан", new List<List<double>>() {new List<double>() {30, 0.2}}},
                {"трет-бутилмеркаптан", new List<List<double>>() {new List<double>() {30, 0.2}}},
                {"пропилмеркаптан", new List<List<double>>() {new List<double>() {30, 0.2}}},
                {"изобутилмеркаптан", new List<List<double>>() {new List<double>() {30, 0.2}}},
                {"втор-бутилмеркаптан", new List<List<double>>() {new List<double>() {30, 0.2}}},
                {"бутилмеркаптан", new List<List<double>>() {new List<double>() {30, 0.2}}},
            };

        /// <summary>
        /// Rows [low, high, norm] of the normative relative uncertainty per component.
        /// CalculationUncertainties takes norm where low ≤ C ≤ high; for example, C = 10 against
        /// row {2.0000001, 20, 4} gives 4. GetReportWrappers1 uses low &lt; C ≤ high to decide
        /// whether a value is normalized at all.
        /// </summary>
        private static readonly Dictionary<string, List<List<double>>> ReqMetrChMassConcNominalConst =
            new Dictionary<string, List<List<double>>>()
            {
                {
                    "сульфид водорода",
                    new List<List<double>>()
                    {
                        new List<double>() {1, 1.4, 5},
                        new List<double>() {1.40000001, 14, 4},
                        new List<double>() {14.0000001, 50, 2.5}
                    }
                },
                {
                    "карбонилсульфид",
                    new List<List<double>>()
                    {
                        new List<double>() {1, 1.25, 10},
                        new List<double>() {1.250000001, 2.5, 5},
                        new List<double>() {2.50000001, 25, 4},
                        new List<double>() {25.0000001, 50, 2.5}
                    }
                },
                {
                    "метилмеркаптан",
                    new List<List<double>>()
                    {
                        new List<double>() {1, 2, 10},
                        new List<double>() {2.0000001, 20, 4},
                        new List<double>() {20.0000001, 50, 2.5}
                    }
                },
                {
                    "этилмеркаптан",
                    new List<List<double>>()
                    {
                        new List<double>() {1, 1.3, 10},
                        new List<double>() {1.30000001, 2.6, 5},
                        new List<double>() {2.60000001, 26, 4},
                        new List<double>() {26.0000001, 50, 2.5}
                    }
                },
                {
                    "изопропилмеркаптан",
                    new List<List<double>>()
                    {
                        new List<double>() {1, 1.6, 10},
                        new List<double>() {1.60000001, 3.2, 5},
                        new List<double>() {3.20000001, 32, 4},
                        new List<double>() {32.0000001, 50, 2.5}
                    }
                },
                {
                    "трет-бутилмеркаптан",
                    new List<List<double>>()
                    {
                        new List<double>() {1, 1.9, 10},
                        new List<double>() {1.90000001, 3.8, 5},
                        new List<double>() {3.80000001, 38, 4},
                        new List<double>() {38.0000001, 50, 2.5}
                    }
                },
                {
                    "пропилмеркаптан",
                    new List<List<double>>()
                    {
                        new List<double>() {1, 1.6, 10},
                        new List<double>() {1.60000001, 3.2, 5},
                        new List<double>() {3.20000001, 32, 4},
                        new List<double>() {32.0000001, 50, 2.5}
                    }
                },
                {
                    "изобутилмеркаптан",
                    new List<List<double>>()
                    {
                        new List<double>() {1, 1.9, 10},
                        new List<double>() {1.90000001, 3.8, 5},
                        new List<double>() {3.80000001, 38, 4},
                        new List<double>() {38.0000001, 50, 2.5}
                    }
                },
                {
                    "втор-бутилмеркаптан",
                    new List<List<double>>()
                    {
                        new List<double>() {1, 1.9, 10},
                        new List<double>() {1.90000001, 3.8, 5},
                        new List<double>() {3.80000001, 38, 4},
                        new List<double>() {38.0000001, 50, 2.5}
                    }
                },
                {
                    "бутилмеркаптан",
                    new List<List<double>>()
                    {
                        new List<double>() {1, 1.9, 10},
                        new List<double>() {1.90000001, 3.8, 5},
                        new List<double>() {3.80000001, 38, 4},
                        new List<double>() {38.0000001, 50, 2.5}
                    }
                }
            };
        #endregion

        #region SignalNoise

        /// <summary>
        /// сигнал на шум 
        /// </summary>
        public static List<PeakSignalNoiseWrapper> SignalNoiseCalcFunction(List<Chromatogram.Model.Chromatogram> chromsEvaluateOMR, Chromatogram.Model.Chromatogram chromZeroSignal, CombineSettings settings, 
            ref string noConcStr, ref string noNoisestr)
        {
            // Collects peaks from all evaluated chromatograms and attaches noise from the
            // zero-signal chromatogram. It computes signal-to-noise and a minimum concentration
            // for each peak, then averages both per distinct peak name. When no peak has a
            // standard concentration or none has noise, the matching message ref is set and an
            // empty list comes back.
            var allPeaks = DataPreparation.GetAllPeaks(chromsEvaluateOMR, settings);

            var allPeakNames = new List<string>();

            foreach (var peak in allPeaks)
            {
                allPeakNames.Add(peak.Name);
            }
            allPeakNames = allPeakNames.Distinct().ToList();

            var chrSignalNoiseWrappers = new List<ChrSignalNoiseWrapper>();

            #region NoisesExtras

            // Each zero-signal channel is matched to peaks by detector name. A peak whose detector
            // has no channel gets no noise extra and later reads NaN.
            foreach ( var i in chromZeroSignal.Channels)
            {
                foreach (var j in allPeaks)
                {
                    if (i.Name == j.Detector)
                    {
                        var noiseValue = Convert.ToDouble(i.Samples.Calculation.NoiseVoltage*1e3);
                        j.Extras.AddOrSet(new Extra()
                        {
                            Key = Id + NoiseConst, 
                            Group = NoiseConst,
                            Value = noiseValue
                        });

                        // The noise window is formatted as "start - end" with three decimals in
                        // the current culture.
                        var noiseInterval = i.Samples.Calculation.StartTime.ToString("F3") + " - " + i.Samples.Calculation.EndTime.ToString("F3");
                        j.Extras.AddOrSet(new Extra()
                        {
                            Key = Id + NoiseIntervalConst,
                            Group = NoiseIntervalConst,
                            Value = noiseInterval
                        });
                    }
                }
            }
            #endregion

            #region DataPreparation

            // Peaks are grouped by chromatogram id. A peak whose ChromId matches none of the
            // evaluated chromatograms takes no further part in the calculation.
            foreach (var chrom in chromsEvaluateOMR)
            {
                chrSignalNoiseWrappers.Add(new ChrSignalNoiseWrapper
                {
                    ChromId = chrom.GetId(),
                    Peaks = new List<PeakWrapper>()
                });

            }

            foreach (var peak in allPeaks)
            {
                foreach (var chrSignalNoise in chrSignalNoiseWrappers)
                {
                    if (peak.ChromId == chrSignalNoise.ChromId)
                    {
                        chrSignalNoise.Peaks.Add(peak);
                    }
                }
            }

            #endregion

            #region NoConc or NoNoise

            // All over an empty sequence is true, so with no peaks at all noConc holds and the
            // noConc message is the one reported.
            var noConc =
                chrSignalNoiseWrappers.All(
                    peaks => peaks.Peaks.All(c => c.ConcStandard.Value == 0));

            // True when every peak's noise extra is missing (NaN) or zero.
            var noNoise = chrSignalNoiseWrappers.All(
                    peaks =>
                        peaks.Peaks.All(
                            n =>
                                double.IsNaN(n.Extras.GetExtraValue<double>(Id + NoiseConst, double.NaN)) |
                                n.Extras.GetExtraValue<double>(Id + NoiseConst, double.NaN) == 0));

            // noConc is tested first, so when both conditions hold only noConcStr is filled.
            if (noConc)
            {
                noConcStr = Resources.Gost34723NoConcForSN;
                return new List<PeakSignalNoiseWrapper>();
            }

            if (noNoise)
            {
                noNoisestr = Resources.Gost34723NoNoise;
                return new List<PeakSignalNoiseWrapper>();
            }

            #endregion

            #region Calculation

            foreach (var chrSignalNoise in chrSignalNoiseWrappers)
            {
                foreach (var peak in chrSignalNoise.Peaks)
                {
                    var signalNoiseCalc = double.NaN;
                    var noise = peak.Extras.GetExtraValue<double>(Id + NoiseConst, double.NaN);
                    var conc = peak.ConcStandard.Value;
                    // A zero concentration becomes NaN, which makes both results NaN; the
                    // averaging step counts these as 0.
                    if (conc == 0)
                    {
                        conc = double.NaN;
                    }
                    var cMinRDi = double.NaN;

                    // Detectors whose name contains Resources.Gost34723DTP, ignoring case, get
                    // their noise scaled by a further 1000.
                    if (peak.Detector.ToLower().Contains(Resources.Gost34723DTP.ToLower()))
                    {
                        noise *= 1000;
                    }

                    // For detectors matching the PFD or PPFD resource names, the response is
                    // treated as growing with the square of concentration. Example: height 200,
                    // noise 2, C 10 gives S/N = 200/(2·100) = 1 and cMin = √(5·2·100/200) ≈ 2.236.
                    if (peak.Detector.ToLower().Contains(Resources.Gost34723DetectorPFD.ToLower()) | peak.Detector.ToLower().Contains(Resources.Gost34723DetectorPPFD.ToLower() ))
                    {
                        signalNoiseCalc = peak.Height*1/(noise*(conc*conc));
                        cMinRDi =  Math.Sqrt(5*noise*(conc*conc)/peak.Height);
                    }
                    else
                    {
                        signalNoiseCalc = peak.Height * 1 / (noise * conc);
                        cMinRDi =  5 * noise * conc / peak.Height;
                    }

                    peak.Extras.AddOrSet(new Extra()
                    {
                        Key = Id + SignalNoiseCalcConst,
                        Group = SignalNoiseCalcConst,
                        Value = signalNoiseCalc
                    });

                    peak.Extras.AddOrSet(new Extra()
                    {
                        Key = Id + CminRDiConst,
                        Group = CminRDiConst,
                        Value = cMinRDi
                    });
                }
            }

            var peaksSignalNoise = new List<PeakSignalNoiseWrapper>();
            foreach (var i in allPeakNames)
            {
                peaksSignalNoise.Add(new PeakSignalNoiseWrapper
                {
                    Name = i,
                    SignalNoise = 0,
                    CminRDI = 0,
                    Peaks = new List<PeakWrapper>()
                });
            }

            // Sums each name's results over all chromatograms, turning NaN into 0 while still
            // counting the peak. Two peaks with S/N 10 and NaN therefore average (10 + 0)/2 = 5.
            foreach (var peaksSignal in peaksSignalNoise)
            {
                foreach (var chr in chrSignalNoiseWrappers)
                {
                    foreach (var peak in chr.Peaks)
                    {
                        if (peak.Name == peaksSignal.Name)
                        {
                            var cMin = peak.Extras.GetExtraValue<double>(Id + SignalNoiseCalcConst, 0);
                            var cR = peak.Extras.GetExtraValue<double>(Id + CminRDiConst, 0);
                            peaksSignal.Peaks.Add(peak);
                            if (double.IsNaN(cMin))
                            {
                                cMin = 0;
                            }

                            peaksSignal.SignalNoise += cMin;

                            if (double.IsNaN(cR))
                            {
                                cR = 0;
                            }

                            peaksSignal.CminRDI += cR;
                        }
                    }
                }
                // If all of a name's peaks were dropped by the chromatogram grouping, Count is
                // zero and both averages become NaN.
                peaksSignal.SignalNoise = peaksSignal.SignalNoise/peaksSignal.Peaks.Count;
                peaksSignal.CminRDI = peaksSignal.CminRDI/peaksSignal.Peaks.Count;
            }
            #endregion

            return peaksSignalNoise;
        }

        #endregion

        #region PreliminaryWork

        /// <summary>
        /// Подготовительные работы
        /// </summary>
        public static void PreliminaryWork(CombineData data, ref Samples samples, List<PeakWrapper> allIndividualPeaks)
        {
            // Runs once with i = 0, so only the first chromatogram of the package is examined; the
            // package must hold at least one chromatogram.
            for (int i = 0; i < 1; i++)
            {
                var chrom = data.Package.AllChromatograms.ToList()[i];
                foreach (var c1 in chrom.Channels)
                {
                    foreach (var peakEx in allIndividualPeaks)
                    {
                        // A peak is tied to a channel when the analysis date, chromatogram number
                        // and detector name all match.
                        if (peakEx.ChromDate == chrom.AnalyseDate & peakEx.ChromNumber == chrom.Number &
                            peakEx.Detector == c1.Name)
                        {
                            // Stores the channel's Samples on the peak so the resolution helpers
                            // read each peak's own data.
                            peakEx.Extras.AddOrSet(new Extra()
                            {
                                Key = Id + Samples,
                                Group = Samples,
                                Value = c1.Samples
                            });
                            // The ref argument ends up holding the last matching channel's
                            // Samples, or stays unchanged when nothing matches.
                            samples = c1.Samples;
                        }
                    }
                }
            }
        }

        #endregion

        #region Resolution

        /// <summary>
        /// Нахождение детектора шума в хроматограмме
        /// </summary>
        private static double FindChannelInNoiseChr(Channels channels, PeakWrapper pks)
        {
            // Returns the first channel with the peak's detector name, as NoiseVoltage × 1e3, the
            // same scale SignalNoiseCalcFunction uses. Returns NaN when the peak is null, no
            // channel matches or the conversion throws.
            double noise = double.NaN;
            foreach (var i in channels)
            {
                if (pks == null)
                {
                    continue;
                }
                if (i.Name == pks.Detector)
                {
                    try
                    {
                        noise = Convert.ToDouble(i.Samples.Calculation.NoiseVoltage*1e3);
                    }
                    catch (Exception) {}
                    break;
                }
            }
            return noise;
        }

        /// <summary>
        /// Пересчет суммарного содержания сернистых соединений и метилмеркаптанов
        /// </summary>
        public static double RecalculationMercAndTotalSulfur(List<PeakObject> sulfarsWrapper, bool needMercaptan,
            List<Chromatogram.Model.Chromatogram> chromsZeroSignal)
        {
            // Sums sulfur over components whose mean height exceeds three times the zero-signal
            // noise. Each such component adds 1/M in mercaptan mode, or nS/M in total mode, where
            // M is its molar mass and nS its S atom count; the sum is scaled by 32.065. Example in
            // total mode: one detected component with M 62.13 and two S atoms gives 32.065·2/62.13
            // ≈ 1.032.
            double totalSulfur = 0;

            // Without zero-signal chromatograms no sum is formed; the result stays 0 and only the
            // message is set.
            if (chromsZeroSignal != null && chromsZeroSignal.Count > 0)
            {
                var zero = new Chromatogram.Model.Chromatogram();
                // Only the last zero-signal chromatogram supplies the noise.
                zero = chromsZeroSignal.LastOrDefault();

                double xiSum = 0;
                double xiMercSum = 0;
                int numberOfS = 0;


                foreach (var i in sulfarsWrapper)
                {
                    var p = i.PeaksWrappers2.FirstOrDefault();

                    if (needMercaptan)
                    {
                        if (i.InHandBook & i.IsMercaptan)
                        {
                            numberOfS = 1;
                        }

                    }
                    else
                    {
                        // In total mode only handbook sulfur components contribute atoms. Each 's'
                        // or 'S' in the formula adds the single digit after it, or 1 when it is
                        // last or followed by a non-digit. Thus "C2H6S2" counts 2, "COS" counts 1,
                        // and "S12" counts 1, since only one character is read.
                        if (i.InHandBook & i.IsSulfur)
                        {
                            var formula = p.Extras.GetExtraValue<string>(Id + FormulaConst, "");

                            if (formula != "")
                            {
                                for (int j = 0; j < formula.Length; j++)
                                {
                                    if (formula[j].ToString().ToLower() == "s")
                                    {
                                        if (j != formula.Length - 1)
                                        {
                                            var number = 0;

                                            try
                                            {
                                                var temp = formula[j+1].ToString();
                                                // A non-digit makes Convert.ToInt32 throw, and the
                                                // catch counts that S once.
                                                number = Convert.ToInt32(temp);
                                                numberOfS += number;
                                            }
                                            catch (Exception)
                                            {
                                                numberOfS++;
                                            }
                                        }
                                        else
                                        {
                                            numberOfS++;
                                        }

                                    }
                                }
                            }
                        }
                    }

                    var noise = FindChannelInNoiseChr(zero.Channels, p);
                    var noiseTriple = noise*3;
                    // Mean height of the replicates. An empty list (0/0) or a NaN noise makes the
                    // comparison false, so xi becomes 0 and the component adds nothing.
                    var responceSum = i.PeaksWrappers2.Sum(h => h.Height)/i.PeaksWrappers2.Count;
                    var xi = responceSum > noiseTriple ? 1 : 0;
                    var molarMass = i.MolarMassSulfar;

                    if (needMercaptan)
                    {
                        if (i.IsMercaptan)
                        {
                            xiMercSum += xi/molarMass;
                        }
                    }
                    else
                    {
                        if (numberOfS > 0)
                        {
                            xiMercSum += xi/molarMass*numberOfS;
                        }
                        // Reset per component so atom counts do not carry over to the next one.
                        numberOfS = 0;
                    }

                    // xiMercSum holds only this component's term; it is moved into the total and
                    // cleared.
                    xiSum += xiMercSum;

                    xiMercSum = 0;
                }
                
                totalSulfur = 32.065*xiSum;
                // Flags and messages are placed on the first element only, so the list must not be
                // empty.
                sulfarsWrapper.FirstOrDefault().noNoiseChromMessage = "";
            }
            else
            {
                sulfarsWrapper.FirstOrDefault().noNoiseChromMessage = Resources.Gost34723CalcSulfurNoNoiseChrom;
            }

            // Marks which uncertainty, mercaptan or total sulfur, is unavailable for this
            // recalculation, on both the noise and no-noise paths.
            if (needMercaptan)
            {
                sulfarsWrapper.FirstOrDefault().noMercSUncert = true;
            }
            else
            {
                sulfarsWrapper.FirstOrDefault().noTotalSUncert = true;
            }

            return totalSulfur;
        }

        /// <summary>
        /// Создание упакованных сульфорсодержащих пиков
        /// </summary>
        public static List<PeakObject> SulfurContainingComponents(List<PeakWrapper> allIndividualPeaks,
            List<PeakWrapper> usedPeaks,
            List<Chromatogram.Model.Chromatogram> allChrs, GostP53367Settings settingsGost, CombineData data,
            ReferencePackage reference, List<GradKoeffsWrapper> gradKoeffsWrapper, bool needLinearCalc)
        {
            // Builds one PeakObject per distinct peak name from its replicates. Each object gets
            // handbook data, calibration coefficients and range-table rows, then per-replicate
            // concentrations, mean/min/max concentration, relative uncertainty, repeatability
            // limit and range. Mercaptan and total sulfur uncertainties are summed on the way.
            // Since names come from allIndividualPeaks, every non-placeholder object has at least
            // one replicate. The method finishes by adding placeholders for the two resource
            // components when they are missing.
            var peakNames = new List<string>();

            foreach (var i in allIndividualPeaks)
            {
                peakNames.Add(i.Name);
            }
            peakNames = peakNames.Distinct().ToList();

            var peaksObjects = new List<PeakObject>();

            if (allIndividualPeaks.Count > 0)
            {
                // Copies each used peak's calibration function onto individual peaks of the same
                // name; when names repeat in usedPeaks, the last one wins.
                foreach (var used in usedPeaks)
                {
                    foreach (var i in allIndividualPeaks)
                    {
                        if (i.Name == used.Name)
                        {
                            i.Function = used.Function;
                        }
                    }
                }

                // Uabs, Urel, Rc and Rlim start as NaN so components outside the tables or with
                // one replicate keep NaN; sums and means start at 0.
                peaksObjects = peakNames.Select(upf => new PeakObject
                {
                    K = 0,
                    Koeffs = new List<double>(),
                    PassportOrGradAcceptabilityError = false,
                    artificial = false,
                    noMercSUncert = false,
                    noTotalSUncert = false,
                    noNoiseChromMessage = "",
                    needClone = false,
                    IsClone = false,
                    IsThiol = false,
                    Formula = "",
                    ConcLessThan1 = false,
                    ConcMoreThan50 = false,
                    InTable1 = false,
                    Name1 = upf,
                    Name2 = "",
                    Cmid = 0,
                    Conc = 0,
                    Cmax = 0,
                    Cmin = 0,
                    CmidMerc = 0,
                    CommonSulfar = 0,
                    IsMercaptan = false,
                    IsSulfur = false,
                    Uabs = double.NaN,
                    Urel = double.NaN,
                    Rc = double.NaN,
                    Rlim = double.NaN,
                    Kmid = 0,
                    MolarMassSulfar = 0,
                    PeaksWrappers2 = new List<PeakWrapper>(),
                    InHandBook = false,
                    MetrologicalChUoTemp = new List<List<List<double>>>(),
                    MetrologicalChMassConcTemp = new List<List<List<double>>>(),
                    sUrelM = double.NaN,
                    sUrel = double.NaN,
                    sUabsM = double.NaN,
                    sUabs = double.NaN,
                    Acceptability = Resources.CommonAcceptable
                }).ToList();




                foreach (var p in peaksObjects)
                {
                    foreach (var i in allIndividualPeaks)
                    {
                        if (p.Name1 == i.Name)
                        {
                            var molarMass  = i.Extras.GetExtraValue<double>(Id + MolarMass, double.NaN);

                            // double.Equals treats NaN as equal to NaN, so this tests whether the
                            // molar mass extra was present. If any replicate has one, the
                            // component counts as in the handbook.
                            if (!molarMass.Equals(double.NaN))
                            {
                                p.InHandBook = true;
                                p.MolarMassSulfar = molarMass;
                            }

                            // The default "0" means a missing extra leaves the component as a
                            // non-thiol.
                            var isThiol = i.Extras.GetExtraValue<string>(Id + ThiolConst, "0");

                            if (isThiol != null)
                            {
                                if (isThiol.ToString() != "0")
                                {
                                    p.IsThiol = true;
                                }
                            }
                           

                            // Each replicate overwrites Formula, so the last replicate's formula
                            // is kept.
                            var formula = i.Extras.GetExtraValue<string>(Id + FormulaConst, "");
                            p.Formula = formula;

                            p.PeaksWrappers2.Add(i);
                        }
                    }
                }

                #region LinearCalc

                if (needLinearCalc)
                {
                    foreach (var p in peaksObjects)
                    {
                        foreach (var grad in gradKoeffsWrapper)
                        {
                            if (p.Name1 == grad.Name)
                            {
                                p.K = grad.Koeffs[0];
                            }
                        }
                    }
                }

                #endregion

                // In linear mode the single averaged coefficient from CalcRegressionCoefficients
                // becomes K. Otherwise the [B, K] list of the log–log fit is assigned, and that
                // list is shared by reference with the wrapper. Koeffs must already be filled, or
                // indexing fails.
                foreach (var p in peaksObjects)
                {
                    foreach (var grad in gradKoeffsWrapper)
                    {
                        if (p.Name1 == grad.Name)
                        {
                            if (needLinearCalc)
                            {
                                p.K = grad.Koeffs[0];
                            }
                            else
                            {
                                p.Koeffs = grad.Koeffs;
                            }
                        }
                    }
                }

                #region UncertaintyTable

                foreach (var pO in peaksObjects)
                {
                    // The component is matched to the first table key that is a synonym of its
                    // name or of its first replicate's group.
                    var value = MetrologicalChMassConcConst.FirstOrDefault(r =>
                    {
                        var p1 = pO.PeaksWrappers2.FirstOrDefault();
                        return p1 != null && (IsRefSynonim2(reference, pO.Name1, r.Key) || IsRefSynonim2(reference, p1.Group, r.Key));
                    });

                    // When nothing matches, FirstOrDefault yields a default pair whose Value is
                    // null, and that null is still added. The later checks therefore test the
                    // first element for null rather than the list for emptiness.
                    pO.MetrologicalChMassConcTemp.Add(value.Value);

                    if (value.Value != null)
                    {
                        pO.InTable1 = true;
                    }

                    // Only the concentration-range table sets InTable1; the uncertainty table
                    // lookup is stored without a flag.
                    var value2 = MetrologicalChUoConst.FirstOrDefault(r =>
                    {
                        var p1 = pO.PeaksWrappers2.FirstOrDefault();
                        return p1 != null && (IsRefSynonim2(reference, pO.Name1, r.Key) || IsRefSynonim2(reference, p1.Group , r.Key));
                    });

                    pO.MetrologicalChUoTemp.Add(value2.Value);
                }
                #endregion

                foreach (var peak in peaksObjects)
                {
                    // Writes the volume extras that the First call below needs. It also resets
                    // UncertaintyNorm and UncertaintyRel to NaN on these replicates.
                    GetAdditionalExtrasExpressions(peak.PeaksWrappers2, allChrs);

                    foreach (var peakEx in peak.PeaksWrappers2)
                    {
                        peak.Kmid += peakEx.Area;
                    }

                    // Kmid is the mean replicate area.
                    peak.Kmid = peak.Kmid / peak.PeaksWrappers2.Count;
                }

                foreach (var peak in peaksObjects)
                {
                    foreach (var peakWrapper in peak.PeaksWrappers2)
                    {
                        // MyConvert turns a volume that cannot be converted into NaN, which then
                        // carries into the concentration.
                        var vol = MyConvert(peakWrapper.Extras.First(e => e.Key == Id + Volume).Value);

                        var conc = Concentration(peakWrapper.Area, vol, peak.K, peak.Koeffs, needLinearCalc);

                        peakWrapper.Extras.AddOrSet(new Extra()
                        {
                            Key = Id + ConcFind,
                            Group = ConcFind,
                            Value = conc
                        });
                    }
                }

                foreach (var peak in peaksObjects)
                {
                    // Linear mode recomputes K·A/Volume from the wrapper's Volume property. The
                    // other mode averages the ConcFind extras, reading 1 for a replicate without
                    // one.
                    for (int i2 = 0; i2 < peak.PeaksWrappers2.Count; i2++)
                    {
                        if (needLinearCalc)
                        {
                            peak.Cmid += peak.K*peak.PeaksWrappers2[i2].Area/peak.PeaksWrappers2[i2].Volume;
                        }
                        else
                        {
                            peak.Cmid += peak.PeaksWrappers2[i2].Extras.GetExtraValue<double>(Id + ConcFind, 1);
                        }
                        
                    }
                    peak.Cmid = peak.Cmid/peak.PeaksWrappers2.Count;
                }

                #region Mercaptan

                double mercSummUabsPow = 0;
                double mercSUabs = 0;
                double mercSUrel = 0;
                double mercCommonCMid = 0;

                foreach (var peak in peaksObjects)
                {
                    if (peak.PeaksWrappers2.Count > 0)
                    {
                        // Cmax and Cmin come from the ConcFind extras, treating a missing value as
                        // 0.
                        peak.Cmax =
                            peak.PeaksWrappers2.Max(c => c.Extras.GetExtraValue<double>(Id + ConcFind, 0));
                        peak.Cmin =
                            peak.PeaksWrappers2.Min(c => c.Extras.GetExtraValue<double>(Id + ConcFind, 0));
                    }
                    else
                    {
                        peak.Cmax = double.NaN;
                        peak.Cmin = double.NaN;
                    }

                    // Mercaptan and sulfur flags and table-based uncertainty apply only to
                    // handbook components; the others keep Urel NaN.
                    if (peak.InHandBook)
                    {
                        if (peak.IsThiol)
                        {
                            peak.IsMercaptan = true;
                        }

                        if (peak.Formula.ToLower().Contains("s"))
                        {
                            peak.IsSulfur = true;
                        }


                        // Both tables must have produced a non-null, non-empty row set for this
                        // component.
                        if (peak.MetrologicalChMassConcTemp != null & peak.MetrologicalChUoTemp != null && 
                            peak.MetrologicalChMassConcTemp.FirstOrDefault() != null & 
                            peak.MetrologicalChUoTemp.FirstOrDefault() != null)
                        {
                            if (peak.MetrologicalChMassConcTemp.FirstOrDefault().Count > 0 & peak.MetrologicalChUoTemp.FirstOrDefault().Count > 0)
                            {
                                if (peak.Cmid < 1)
                                {
                                    peak.ConcLessThan1 = true;
                                }

                                if (peak.Cmid > 50)
                                {
                                    peak.ConcMoreThan50 = true;
                                }
                                // For the range containing Cmid, Urel = a − b·Cmid. For a
                                // single-range component with row {30, 0.2} and Cmid 20, Urel =
                                // 26. For the two-range entry with Cmid 5, the first range gives
                                // 30 − 1.5·5 = 22.5. Cmid below 1 matches no range and leaves Urel
                                // NaN.
                                for (int i = 0; i < peak.MetrologicalChMassConcTemp.FirstOrDefault().Count; i++)
                                {
                                    if (peak.Cmid >= peak.MetrologicalChMassConcTemp.FirstOrDefault()[i][0] & peak.Cmid <= peak.MetrologicalChMassConcTemp.FirstOrDefault()[i][1])
                                    {
                                        peak.Urel = peak.MetrologicalChUoTemp.FirstOrDefault()[i][0] - peak.MetrologicalChUoTemp.FirstOrDefault()[i][1]*peak.Cmid;

                                        // Cmid in the second range of the component synonymous
                                        // with Resources.Gost34723HydrogenSulfide gets a fixed 15
                                        // instead of the formula.
                                        if (i == 1)
                                        {
                                            if (IsRefSynonim2(reference, peak.Name1, Resources.Gost34723HydrogenSulfide))
                                            {
                                                peak.Urel = 15;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Above 50 every range misses, and each pass writes 50 −
                                        // b·Cmid; the last row wins. With a single row b = 0.2 and
                                        // Cmid 60, Urel = 38.
                                        if (peak.ConcMoreThan50)
                                        {
                                            peak.Urel = 50 - peak.MetrologicalChUoTemp.FirstOrDefault()[i][1]*peak.Cmid;
                                        }
                                    }
                                }
                            }
                        }
                    }


                    // For mercaptans, sulfur content S = Cmid·32.065/M and its absolute
                    // uncertainty Urel·S/100 are found, and the square is accumulated. Example:
                    // Cmid 10, M 64.13 gives S = 5.0; with Urel 28 the uncertainty is 1.4 and its
                    // square 1.96. NaN squares count as 0.
                    if (peak.IsMercaptan)
                    {
                        if (peak.Cmid >= 1)
                        {
                            var sulfarisation = peak.Cmid*32.065/peak.MolarMassSulfar; // расчет содержания серы

                            mercCommonCMid += sulfarisation;

                            var mercsUabs = peak.Urel*sulfarisation/100;

                            var mercsUabsPow = mercsUabs*mercsUabs;

                            if (double.IsNaN(mercsUabsPow))
                            {
                                mercsUabsPow = 0;
                            }

                            mercSummUabsPow += mercsUabsPow;
                            
                        }
                    }

                    // The same sulfur content and squared uncertainty are summed over every
                    // component with Cmid ≥ 1, mercaptan or not, for the total-sulfur uncertainty.
                    // This step also sets the component's own absolute uncertainty, Uabs =
                    // Urel·Cmid/100.
                    if (peak.Cmid >= 1)
                    {
                        var sulfarisation = peak.Cmid * 32.065 / peak.MolarMassSulfar; // расчет содержания серы

                        if (double.IsNaN(mercSUabs))
                        {
                            mercSUabs = 0;
                        }

                        mercSUabs += sulfarisation;

                        peak.Uabs = peak.Urel * peak.Cmid / 100;

                        var mercsUabs = peak.Urel * sulfarisation / 100;

                        var mercsUabsPow = mercsUabs * mercsUabs;

                        if (double.IsNaN(mercsUabsPow))
                        {
                            mercsUabsPow = 0;
                        }

                        mercSUrel += mercsUabsPow;
                    }

                    if (peak.IsMercaptan)
                    {
                        if (peak.Cmid >= 1)
                        {
                            peak.CmidMerc = peak.Cmid*32.065/peak.MolarMassSulfar;
                        }
                    }

                    if (peak.Cmid >= 1)
                    {
                        peak.CommonSulfar = peak.Cmid*32.065/peak.MolarMassSulfar;
                    }

                    // The repeatability factor is 1 for 1 < Cmid ≤ 10 and 0.8 otherwise, including
                    // Cmid exactly 1. It is NaN when Cmid lies outside [1, 50]. Example: Cmid 5
                    // with Urel 22.5 gives Rlim 22.5; Cmid 20 with Urel 26 gives 20.8.
                    var pointEight = 0.8;

                    if (peak.Cmid > 1 && peak.Cmid <= 10)
                    {
                        pointEight = 1;
                    }

                    if (peak.Cmid > 10 && peak.Cmid <= 50)
                    {
                        pointEight = 0.8;
                    }

                    if (peak.ConcLessThan1 | peak.ConcMoreThan50)
                    {
                        pointEight = double.NaN;
                    }

                    peak.Rlim = pointEight*peak.Urel;

                    // Rc is the replicate spread in percent of the mean. Cmax 10.4, Cmin 9.6 and
                    // Cmid 10 give 8; a single replicate leaves Rc NaN.
                    if (peak.PeaksWrappers2.Count >= 2)
                    {
                        peak.Rc = (peak.Cmax - peak.Cmin)/peak.Cmid*100;
                    }
                }

                // Square root of the summed squares, with a zero or NaN sum giving NaN.
                mercSUrel = double.IsNaN(mercSUrel) | mercSUrel.IsZero() ? double.NaN : Math.Sqrt(mercSUrel);

                // Relative total-sulfur uncertainty in percent. One component with root 1.4 and
                // sulfur content 5 yields 28, the same as its own Urel.
                var mercSUrelDivide = (mercSUrel*100)/mercSUabs;

                mercSummUabsPow = double.IsNaN(mercSummUabsPow) | mercSUrel.IsZero() ? double.NaN : Math.Sqrt(mercSummUabsPow);
                var mercSUabsDivide = (mercSummUabsPow*100)/mercCommonCMid;

                // The summary results go on the first PeakObject only: sUrelM for mercaptans and
                // sUrel for total sulfur.
                peaksObjects.FirstOrDefault().sUrelM = mercSUabsDivide;
                peaksObjects.FirstOrDefault().sUrel = mercSUrelDivide;

                peaksObjects.FirstOrDefault().CommonMercaptanSulfur123 = new DeltaValueRounded(mercSummUabsPow, mercSUrel, 0);

                #endregion
            }
            else
            {
                // Without any individual peaks, only placeholder objects for the two resource
                // components are returned.
                var noPeaksSulfar = new List<string>
                {
                    Resources.Gost34723HydrogenSulfide,
                    Resources.Gost34723CarbonylSulfide
                };
                peaksObjects = NoPeaksCreateCollection(peaksObjects, noPeaksSulfar);
            }

            var needH2S = true;
            var needCOS = true;

            // A component counts as present when IsRefSynonim2 matches its name to the resource
            // name, so synonyms also prevent a placeholder.
            foreach (var peak in peaksObjects)
            {
                if (IsRefSynonim2(reference, peak.Name1, Resources.Gost34723HydrogenSulfide))
                {
                    needH2S = false;
                }

                if (IsRefSynonim2(reference, peak.Name1, Resources.Gost34723CarbonylSulfide))
                {
                    needCOS = false;
                }
            }


            if (needH2S)
            {
                var noPeaksHydrogenSulfide = new List<string>
                {
                    Resources.Gost34723HydrogenSulfide
                };
                peaksObjects = NoPeaksCreateCollection(peaksObjects, noPeaksHydrogenSulfide);
            }

            if (needCOS)
            {
                var noPeaksCarbonylSulfide = new List<string>
                {
                    Resources.Gost34723CarbonylSulfide
                };
                peaksObjects = NoPeaksCreateCollection(peaksObjects, noPeaksCarbonylSulfide);
            }

            return peaksObjects;
        }

        /// <summary>
        /// Appends placeholder objects, marked artificial and with zero values instead of NaN, to
        /// the given list and returns that same list. Fields not set here keep whatever PeakObject
        /// initialises them to.
        /// </summary>
        public static List<PeakObject> NoPeaksCreateCollection(List<PeakObject> peaksObjects1, List<string> peaksNames)
        {
            foreach (var name in peaksNames)
            {
                peaksObjects1.Add(new PeakObject()
                {
                    artificial = true,
                    Name1 = name,
                    Name2 = "",
                    Cmid = 0,
                    Conc = 0,
                    Cmax = 0,
                    Cmin = 0,
                    CmidMerc = 0,
                    CommonSulfar = 0,
                    IsMercaptan = false,
                    IsSulfur = false,
                    Uabs = 0,
                    Urel = 0,
                    Rc = 0,
                    Rlim = 0,
                    Kmid = 0,
                    MolarMassSulfar = 0,
                    PeaksWrappers2 = new List<PeakWrapper>(),
                    InHandBook = false,
                    MetrologicalChUoTemp = new List<List<List<double>>>(),
                    MetrologicalChMassConcTemp = new List<List<List<double>>>()
                });
            }
            return peaksObjects1;
        }

        /// <summary>
        /// Inverts the calibration. The nonlinear case solves lg A = B + K·lg(C·q), with koefs[0] =
        /// B and koefs[1] = K: for B 1, K 1, A 1000 and q 2 it gives 10^((3 − 1)/1)/2 = 50. The
        /// linear case is C = k·A/q: for k 0.01, A 1000 and q 2 it gives 5.
        /// </summary>
        private static double Concentration(double responce, double volume, double k, List<double> koefs, bool needLinearCalc)
        {
            var conc = double.NaN;

            if (!needLinearCalc)
            {
                conc = Math.Pow(10, (Math.Log10(responce) - koefs[0])/koefs[1])/volume;
            }
            else
            {
                conc = (k*responce/volume);
            }

            return conc;
        }

        #endregion
        #region ResolutionWork

        public static List<PeakObject> CreateWrappersAndFindResolution(List<PeakWrapper> allIndividualPeaks, Samples samples)
        {
            // Peaks are ordered by chromatogram number first, so names follow their first
            // appearance in that order. Each name is then paired with the next one to measure the
            // resolution between neighbours.
            allIndividualPeaks = allIndividualPeaks.OrderBy(n => n.ChromNumber).ToList();
            var peakNames = new List<string>();
            foreach (var i in allIndividualPeaks)
            {
                peakNames.Add(i.Name);
            }
            peakNames = peakNames.Distinct().ToList();

            var peakObjects = new List<PeakObject>();

            // The last name has no neighbour and gets an empty Name2, which later forces its
            // Resolution to NaN.
            for (var i = 0; i < peakNames.Count; i++)
            {
                if (i < peakNames.Count - 1)
                {
                    peakObjects.Add(new PeakObject
                    {
                        Name1 = peakNames[i],
                        Name2 = peakNames[i + 1],
                        PeaksWrappers = new List<List<PeakWrapper>>()
                    });
                }
                else
                {
                    peakObjects.Add(new PeakObject
                    {
                        Name1 = peakNames[i],
                        Name2 = "",
                        PeaksWrappers = new List<List<PeakWrapper>>()
                    });
                }
            }

            // Each Name1 peak starts its own inner list; the Name2 peaks from the same
            // chromatogram are appended to it afterwards.
            foreach (var peakObject in peakObjects)
            {
                foreach (var p in allIndividualPeaks)
                {
                    if (peakObject.Name1 == p.Name)
                    {
                        peakObject.PeaksWrappers.Add(new List<PeakWrapper>
                        {
                            p
                        });
                    }
                }
            }

            foreach (var peakObject in peakObjects)
            {
                foreach (var p in allIndividualPeaks)
                {
                    if (peakObject.Name2 == p.Name)
                    {
                        foreach (var pWrapper in peakObject.PeaksWrappers)
                        {
                            if (pWrapper[0].ChromId == p.ChromId)
                            {
                                pWrapper.Add(p);
                            }
                        }
                    }
                }
            }

            foreach (var peakObject in peakObjects)
            {
                double resolutionSum = 0;
                foreach (var peakWrapper in peakObject.PeaksWrappers)
                {
                    if (peakWrapper.Count > 1)
                    {
                        var exOne = peakWrapper[0];
                        var exTwo = peakWrapper[1];

                        // Null detectors become empty strings, so null and "" compare as the same
                        // detector.
                        if (exOne.Detector == null)
                        {
                            exOne.Detector = "";
                        }
                        if (exTwo.Detector == null)
                        {
                            exTwo.Detector = "";
                        }

                        // Pairs on different detectors make the sum NaN, and once NaN the sum
                        // stays NaN.
                        if (exOne.Detector == exTwo.Detector)
                        {
                            var resolution = FindResolution(exOne, exTwo, samples);
                            resolutionSum += resolution;
                        }
                        else
                        {
                            resolutionSum = double.NaN;
                        }
                    }
                }
                // Averages over every Name1 occurrence, including those without a partner in their
                // chromatogram, which add nothing. Pairs of 1.4 and 1.6 give 1.5.
                peakObject.Resolution = resolutionSum/peakObject.PeaksWrappers.Count;

                // Fewer than two occurrences, or no neighbour name, gives NaN resolution.
                if (peakObject.PeaksWrappers.Count < 2 | peakObject.Name2 == "")
                {
                    peakObject.Resolution = double.NaN;
                }
            }

            return peakObjects;
        }

        /// <summary>
        /// Returns divider·(tB − tA)/(wA + wB), where w is each peak's width at a fraction of its
        /// height. The defaults 1.177 and 0.5 are the half-height resolution formula. Example: tops
        /// at 2.0 and 2.3 with half-height widths 0.1 each give 1.177·0.3/0.2 ≈ 1.766.
        /// </summary>
        private static double FindResolution(PeakWrapper peakExA, PeakWrapper peakExB, Samples _samples)
        {
            var _lineParts2 = peakExB.Points;
            var _lineParts = peakExA.Points;

            int lineBeginIndex2;
            int lineEndIndex2;
            var _line2 = GetLine(peakExB, out lineBeginIndex2, out lineEndIndex2, _samples);

            int lineBeginIndex;
            int lineEndIndex;
            var _line = GetLine(peakExA, out lineBeginIndex, out lineEndIndex, _samples);

            var divider = 1.177;
            var part = 0.5;

            // The valley test runs only when peak A ends exactly where B begins, within 1e-9.
            if (Math.Abs(_lineParts.End.Time - _lineParts2.Begin.Time) < 1e-9)
            {
                var samples = peakExA.Extras.GetExtraValue<Samples>(Id + Samples, _samples);

                // Signal above each peak's baseline at the point where they touch.
                var timeToEndA = Math.Abs(samples.Data[lineEndIndex] - _line.X2Y(lineEndIndex));
                var timeToStartB = Math.Abs(samples.Data[lineBeginIndex2] - _line2.X2Y(lineBeginIndex2));

                var timeEnd = timeToEndA < timeToStartB ? timeToEndA : timeToStartB;


                if (timeEnd > 0)
                {
                    var heightA = peakExA.Height;
                    var endAA = 0.5*heightA;

                    var heightB = peakExB.Height;
                    var endBB = 0.5*heightB;

                    // Example: heights 100 and 60 with a valley of 40. Half of the lower height is
                    // 30 < 40, and 0.607·60 = 36.4 < 40, so the 0.882 fraction is used. A valley
                    // of 35 gives 36.4 ≥ 35 and the 0.607 fraction.
                    var endTimeMin = Math.Min(endAA, endBB);

                    // A valley above the fraction of the lower peak's height means the peaks are
                    // not apart there; the branch picks 0.882 with factor 0.5, or 0.607 with factor 1.
                    if (endTimeMin < timeEnd)
                    {
                        endAA = 0.607*heightA;
                        endBB = 0.607*heightB;

                        endTimeMin = Math.Min(endAA, endBB);

                        if (endTimeMin < timeEnd)
                        {
                            divider = 0.5;
                            part = 0.882;
                        }
                        else
                        {
                            divider = 1;
                            part = 0.607;
                        }
                    }
                }
            }

            var partHeight =
                GetPartHeightWidth(peakExB, _line2, lineBeginIndex2, lineEndIndex2, part, _samples);

            var partHeight2 =
                GetPartHeightWidth(peakExA, _line, lineBeginIndex, lineEndIndex, part, _samples);

            return divider*(_lineParts2.Top.Time - _lineParts.Top.Time)/(partHeight + partHeight2);
        }

        private static double GetPartHeightWidth(PeakWrapper peakEx, Line line, int beginIndex, int endIndex,
            double part, Samples _samples)
        {
            // Walks the peak's samples from begin toward end and measures the signal's distance
            // from the baseline line. The first point reaching part·height opens the width, and
            // the first later point below it closes the width one index earlier. Without a drop,
            // the width ends at endIndex.
            var p = peakEx;
            var samples = p.Extras.GetExtraValue<Samples>(Id + Samples, _samples);
            var height = p.Height*part;

            var beginHeightIndex = beginIndex;
            var endHeightIndex = endIndex;

            for (int i = beginIndex; i < endIndex; i++)
            {
                var delta = Math.Abs(samples.Data[i] - line.X2Y(i));

                if (beginHeightIndex == beginIndex)
                {
                    if (delta >= height) beginHeightIndex = i;
                }
                else
                {
                    if (delta < height)
                    {
                        endHeightIndex = i - 1;
                        break;
                    }
                }
            }

            // The width is the time between the two indices, taken from the peak's stored Samples
            // or the fallback.
            return samples.IndexToTime(endHeightIndex, false) - samples.IndexToTime(beginHeightIndex, false);
        }

        private static Line GetLine(PeakWrapper peakEx, out int beginIndex, out int endIndex, Samples _samples)
        {
            // Builds the peak's straight baseline between its begin and end points in sample-index
            // space, clamping the indices to the data range.
            var samples = peakEx.Extras.GetExtraValue<Samples>(Id + Samples, _samples);

            beginIndex = samples.TimeToIndex(peakEx.Points.Begin.Time, false);
            endIndex = samples.TimeToIndex(peakEx.Points.End.Time, false);

            if (beginIndex < 0) beginIndex = 0;
            if (endIndex >= samples.Data.Count) endIndex = samples.Data.Count - 1;

            return new Line(beginIndex, peakEx.Points.Begin.Response, endIndex, peakEx.Points.End.Response);
        }

        #endregion

        #region ConcentrationCreateWrappers
        public static List<ReportPeaksWrapper> GetReportWrappers1(ReferencePackage reference,
            List<PeakWrapper> usedPeaksFull, List<string> usedPeaksFullString, string round, bool notRound)
        {
            // notRound switches every format to "R", which also skips the rounding of the
            // uncertainties below.
            if (notRound)
            round = "R";

            var reportPeaksWrappers = new List<ReportPeaksWrapper>();

            // One report wrapper per name, in the order of usedPeaksFullString; each matching peak
            // adds one row to it.
            foreach (var name in usedPeaksFullString)
            {
                var inside = new List<ReportPeaksWrapperInside>();

                reportPeaksWrappers.Add(new ReportPeaksWrapper
                {
                    Name = name,
                    Values = inside
                });
            }

            foreach (var peakWrapper in reportPeaksWrappers)
            {
                foreach (var uPf in usedPeaksFull)
                {
                    if (peakWrapper.Name == uPf.Name)
                    {
                        var calibrationFunction = uPf.Function as PolynomialCalibrationFunction;

                        if (calibrationFunction != null)
                        {
                            // NeedShow is set when the polynomial coefficients are neither all
                            // zero nor all NaN; Equals treats NaN as equal to NaN.
                            if (!calibrationFunction.K.All(v => v.Equals(0)))
                            {
                                if (!calibrationFunction.K.All(v => v.Equals(double.NaN)))
                                {
                                    peakWrapper.NeedShow = true;
                                }
                            }
                            
                        }

                        peakWrapper.InHandBook = uPf.Extras.GetExtraValue(Gost34723InHandbook, true);

                        #region Calculations
                        // концентрация
                        var conc = (!double.IsNaN(uPf.ConcStandard.Value) | uPf.ConcStandard.Value.IsNotNull()) & !uPf.ConcStandard.Value.IsZero()
                                ? uPf.ConcStandard.Value
                                : uPf.Conc.Value;

                        var uoNorm1 = uPf.Extras.GetExtraValue(Id + UncertaintyRelFull, double.NaN);

                        var uoNorm2 = new DeltaValueRounded(uoNorm1, uoNorm1, 2).Delta;

                        // для нормативов УнОр
                        var uNorm1 = uPf.Extras.GetExtraValue(Id + UncertaintyNorm, double.NaN);

                        var uNorm2 = new DeltaValueRounded(uNorm1, uNorm1, 2).Delta;
                        #endregion

                        #region Linear
                        var detector = uPf.Detector != null ? uPf.Detector : "";

                        var detectorFlag = false;
                        var detectorLinear = false;
                        // Detectors other than PFD and PPFD are treated as linear, and for them a
                        // concentration outside [40, 60], such as 35, is flagged.
                        if (!(detector.ToLower().Contains(Resources.Gost34723DetectorPFD.ToLower()) | detector.ToLower().Contains(Resources.Gost34723DetectorPPFD.ToLower())))
                        {
                            detectorLinear = true;
                            if (conc < 40 | conc > 60)
                            {
                                detectorFlag = true;
                            }
                        }
                        #endregion

                        #region Acceptability

                        var accept = false;

                        // Looks up the normative rows by lowercased name or group. A row counts
                        // when low < conc ≤ high, so a concentration of exactly 1 matches no row
                        // and is reported as non-normalized.
                        var value = ReqMetrChMassConcNominalConst.FirstOrDefault(r => IsRefSynonim2(reference, uPf.Name.ToLower(), r.Key.ToLower()) || IsRefSynonim2(reference, uPf.Group.ToLower(), r.Key.ToLower()));

                        if (value.Value != null)
                        {
                            foreach (var concNow in value.Value)
                            {
                                if (conc > concNow[0] & conc <= concNow[1])
                                {
                                    accept = true;
                                }
                            }
                        }

                        var acceptabilityString = Resources.Gost34723NonNormalized;

                        if (accept)
                        {
                            // A normalized value is acceptable unless its rounded relative
                            // uncertainty exceeds the rounded norm; 3.2 against 4 is acceptable.
                            acceptabilityString = uoNorm2 > uNorm2 ? Resources.CommonUnacceptable : Resources.CommonAcceptable;
                        }

                        #endregion

                        // For the volume, the first letter of the format becomes 'G', so "F3"
                        // formats as "G3".
                        var round1 = round;

                        if (round != "R")
                        {
                            var chars = round1.ToCharArray();
                            chars[0] = 'G';
                            round1 = new string(chars);
                        }
                        else
                        {
                            uoNorm2 = uoNorm1;
                            uNorm2 = uNorm1;
                        }

                        var vol = uPf.Extras.First(e => e.Key == Gost34723Vol).Value != null
                            ? ((double) uPf.Extras.First(e => e.Key == Gost34723Vol).Value).ToString(round1)
                            : " ";

                        var area = !double.IsNaN(uPf.Area) | uPf.Area.IsNotNull() | !uPf.Area.IsZero()
                            ? uPf.Area.ToString(round)
                            : " ";

                        // The absolute uncertainty was stored as an F3 string; MyConvert parses it
                        // back, yielding NaN if parsing fails.
                        var uAbs1 = uPf.Extras.First(e => e.Key == Id + UncertaintyAbs).Value != null
                            ? MyConvert(uPf.Extras.First(e => e.Key == Id + UncertaintyAbs).Value)
                            : double.NaN;

                        // Counts the decimals needed, stopping once conc·10^z is whole. 2.5 stops
                        // at z = 1 and is kept; 2.1234 reaches 4 and is passed through
                        // DeltaValueRounded with 3.
                        var zeroAfterComma = 0;
                        while (zeroAfterComma <= 3 && (conc * Math.Pow(10, 1 + zeroAfterComma)) % 10 != 0)
                        {
                            zeroAfterComma++;
                        }

                        if (zeroAfterComma > 3)
                            conc = new DeltaValueRounded(conc, conc, 3).Delta;

                        // Numbers are written with the invariant culture, and NaN becomes a single
                        // space.
                        var inside = new ReportPeaksWrapperInside
                        {
                            Name = peakWrapper.Name,
                            isLinear = detectorLinear,
                            notInRangeForLinears = detectorFlag,
                            Conc = double.IsNaN(conc) ? " " : conc.ToString(CultureInfo.InvariantCulture),
                            Area = area,
                            Uabs = double.IsNaN(uAbs1) ? " " : uAbs1.ToString(CultureInfo.InvariantCulture),
                            Uotn = double.IsNaN(uoNorm2) ? " " : uoNorm2.ToString(CultureInfo.InvariantCulture),
                            Unorm = double.IsNaN(uNorm2) ? " " : uNorm2.ToString(CultureInfo.InvariantCulture),
                            Vol = vol,
                            Acceptability = acceptabilityString
                        };

                        peakWrapper.Values.Add(inside);
                    }
                }
            }
            foreach (var peakWrapper in reportPeaksWrappers)
            {
                // Rows are ordered by the concentration text, not by its numeric value.
                peakWrapper.Values = peakWrapper.Values.OrderBy(c => c.Conc).ToList();
            }


            return (reportPeaksWrappers);
        }
        #endregion

        #region FindUo

        private static double FindUo(PeakWrapper2Values values, ReferencePackage reference, double conc)
        {
            // Returns a − b·C for the range holding C, using the value's own Conc when conc is
            // NaN, and marks the value as in the handbook when both tables have rows. A negative
            // result for the component synonymous with Resources.Gost34723HydrogenSulfide becomes
            // 15: C = 12 gives 15 − 15·12 < 0, so 15 is returned. A concentration outside every
            // range returns NaN.
            var uValue = double.NaN;

            if (values.MetrologicalChMassConcTemp != null & values.MetrologicalChUoTemp != null)
            {
                var c = values.MetrologicalChMassConcTemp.FirstOrDefault();
                var u = values.MetrologicalChUoTemp.FirstOrDefault();
                if (u != null)
                {
                    if (c != null && ( c.Count > 0 & u.Count > 0))
                    {
                        values.InHandBook = true;
                        for (int i = 0; i < c.Count; i++)
                        {
                            var newConc = double.IsNaN(conc) ? values.Conc : conc;
                            if (newConc >= c[i][0] & newConc <= c[i][1])
                            {
                                uValue = u[i][0] - u[i][1]*newConc;

                                if (uValue < 0)
                                {
                                    if (IsRefSynonim2(reference, values.Name, Resources.Gost34723HydrogenSulfide))
                                    {
                                        uValue = 15;
                                        return uValue;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return uValue;
        }

        #endregion

        #region CalcNotLinear
        /************************** Относительное среднеквадратическое отклонение ***********/
        // 3.5.2.3 относительное отклонение rkj
        public static List<PeakWrapper2> CalcRelativeDiscrepancy(List<PeakWrapper> usedPeaksFull, string currentCalcString,
            CombineData data, ReferencePackage reference, ref List<PeakGradRelation> gradPeaks)
        {
            // Builds one PeakWrapper2 per distinct name with a value per peak. Replicates of equal
            // concentration are grouped, their spread ValuePairRkj is computed and compared with
            // the limit gradient·Uo, and the clamped concentration span per name goes into
            // gradPeaks. Concentrations with fewer than three replicates are listed in
            // ConcLessList.
            var peaks = new List<PeakWrapper2>();
            var pksConc = new List<double>();
            var pksNames = new List<string>();

            double k;

            foreach (var pks in usedPeaksFull)
            {
                k = (!double.IsNaN(pks.ConcStandard.Value) | pks.ConcStandard.Value.IsNotNull()) & !pks.ConcStandard.Value.IsZero() ? pks.ConcStandard.Value : pks.Conc.Value;

                pksNames.Add(pks.Name);
                pksConc.Add(k);
            }

            pksNames = pksNames.Distinct().ToList();

            foreach (var pk in pksNames)
            {
                peaks.Add(new PeakWrapper2()
                {
                    Name = pk,
                    Values = new List<PeakWrapper2Values>(),
                    ConcLessList = new List<string>()
                });
            }

            foreach (var p in peaks)
            {
                foreach (var pks in usedPeaksFull)
                {
                    if (p.Name == pks.Name)
                    {
                        #region NeedShow

                        var calibrationFunction = pks.Function as PolynomialCalibrationFunction;
                        if (calibrationFunction != null)
                        {
                            if (!calibrationFunction.K.All(v => v.Equals(0)))
                            {
                                if (!calibrationFunction.K.All(v => v.Equals(double.NaN)))
                                {
                                    p.NeedShow = true;
                                }
                            }

                        }
                        #endregion
                        // One value per peak. Its numbers stay at zero until the next pass fills
                        // them from the peak with the same chromatogram id.
                        p.Values.Add(new PeakWrapper2Values
                        {
                            Name = pks.Name,
                            IsLinearDetector = false,
                            Conc = 0,
                            Chrom = pks.ChromId,
                            ChromDate = pks.ChromDate,
                            ChromNum = pks.ChromNumber.ToString(),
                            K = new List<double>(),
                            Height = 0,
                            Resp = 0,
                            Vol = 0,
                            ValuePairRkjNorm = 0,
                            InHandBook = pks.Extras.GetExtraValue(Gost34723InHandbook, false),
                            MetrologicalChMassConcTemp = new List<List<List<double>>>(),
                            MetrologicalChUoTemp = new List<List<List<double>>>()
                        });
                    }
                }
            }

            foreach (var p in peaks)
            {
                foreach (var pks in usedPeaksFull)
                {
                    if (p.Name == pks.Name)
                    {
                        k = (!double.IsNaN(pks.ConcStandard.Value) | pks.ConcStandard.Value.IsNotNull()) & !pks.ConcStandard.Value.IsZero() 
                            ? pks.ConcStandard.Value 
                            : pks.ConcStandard.Value;
                        foreach (var val in p.Values)
                        {
                            if (val.Chrom == pks.ChromId)
                            {
                                // Table rows are attached only when a matching key is found, which
                                // keeps the lists empty rather than holding null.
                                var value = MetrologicalChMassConcConst.FirstOrDefault(r => IsRefSynonim2(reference, val.Name, r.Key) || IsRefSynonim2(reference, pks.Group, r.Key));

                                if (value.Key != null & value.Value != null)
                                {
                                    val.MetrologicalChMassConcTemp.Add(value.Value);
                                }

                                var value2 = MetrologicalChUoConst.FirstOrDefault(r => IsRefSynonim2(reference, val.Name, r.Key) || IsRefSynonim2(reference, pks.Group, r.Key));

                                if (value.Key != null & value.Value != null)
                                {
                                    val.MetrologicalChUoTemp.Add(value2.Value);
                                }

                                // Same decimal test as in GetReportWrappers1. Here a concentration
                                // with more than three decimals takes DeltaValueRounded's Value.
                                var zeroAfterComma = 0;
                                while (zeroAfterComma <= 3 && (k * Math.Pow(10, 1 + zeroAfterComma)) % 10 != 0)
                                {
                                    zeroAfterComma++;
                                }

                                if (zeroAfterComma > 3)
                                    k = new DeltaValueRounded(k, k, 3).Value;

                                var det = pks.Detector != null ? pks.Detector : "";
                                if (!(det.ToLower().Contains(Resources.Gost34723DetectorPFD.ToLower()) | det.ToLower().Contains(Resources.Gost34723DetectorPPFD.ToLower())))
                                {
                                    val.IsLinearDetector = true;
                                }

                                val.Conc = k;
                                // The calibration coefficients come from whichever supported
                                // function type the peak has, or an empty list.
                                val.K = GetCalibrationCoeffs(pks.Function);
                                val.Height = pks.Height;
                                val.Resp = pks.Area;
                                // MyConvert accepts the volume as the round-trip string or as the
                                // double, depending on which method wrote it last.
                                val.Vol = MyConvert(pks.Extras.First(e => e.Key == Gost34723Vol).Value);
                                val.RespCol = new List<double>();
                                val.ConcCol = new List<double>();
                                val.VolCol = new List<double>();
                                val.ConcCount = 0;
                            }
                        }
                    }
                    
                }
            }

                

            // Compares every value with every other value of the same name, including itself. So
            // ConcCount is at least 1, and three injections at 5 each give ConcCount 3 with
            // three-element collections.
            foreach (var p in peaks)
            {
                foreach (var val in p.Values)
                {
                    foreach (var p1 in peaks)
                    {
                        foreach (var val1 in p1.Values)
                        {
                            if (val1.Name == val.Name & val1.Conc.IsEqual(val.Conc))
                            {
                                val.ConcCol.Add(val1.Conc);
                                val.VolCol.Add(val1.Vol);
                                val.RespCol.Add(val1.Resp);
                                val.ConcCount++;
                            }
                        }
                    }
                }
            }

            foreach (var p in peaks)
            {
                var concs2 = new List<double>();
                foreach (var val in p.Values)
                {
                    concs2.Add(val.Conc);
                }
                concs2 = concs2.Distinct().ToList();

                // Values is never empty here, because each name came from a peak. The span is
                // clamped to [1, 50]: concentrations 0.5, 5 and 80 give Cmin 1 and Cmax 50.
                var concMax = concs2.Max();
                if (concMax > 50)
                {
                    concMax = 50;
                }

                var concMin = concs2.Min();
                if (concMin < 1)
                {
                    concMin = 1;
                }

                gradPeaks.Add(new PeakGradRelation
                {
                    Name =  p.Name,
                    Cmin =  concMin,
                    Cmax = concMax
                });

                foreach (var val in p.Values)
                {
                    var gradientPwr = 0.8;
                    var uObrAku = FindUo(val, reference, double.NaN);
                    p.InHandBook = val.InHandBook;
                    var valueRkj = double.NaN;
                    var valueMax = double.NaN;
                    var valueMin = double.NaN;
                    var valueSum = double.NaN;

                    // Linear detectors measure the spread of C·V/A ratios over the replicates with
                    // nonzero, non-NaN concentration and response.
                    if (val.IsLinearDetector)
                    {
                        var cLNormList = new List<double>();

                        for (int i = 0; i < val.ConcCount; i++)
                        {
                            if (!val.ConcCol[i].IsZeroOrNan() & !(val.RespCol[i].IsZeroOrNan()))
                            {
                                var cLNorm = (val.ConcCol[i]*val.VolCol[i])/val.RespCol[i];
                                cLNormList.Add(cLNorm);
                            }
                        }

                        // An empty cLNormList (all replicates zero or NaN) leaves the spread NaN.
                        if (cLNormList.Count > 0)
                        {
                            valueMax = cLNormList.Max();
                            valueMin = cLNormList.Min();
                            valueSum = cLNormList.Sum()/cLNormList.Count;
                        }

                        val.ValuePairRkjNorm = gradientPwr*uObrAku;
                    }
                    else
                    {
                        // Inside the span, the factor falls linearly from 0.8 at concMin to 0.65
                        // at concMax. With span 1–50 and C 25.5 the factor is 0.8 − 0.5·0.15 =
                        // 0.725; with Uo 24.9 the limit becomes about 18.05.
                        if (val.Conc > concMin & val.Conc < concMax)
                        {
                            var uObrAkuMin = FindUo(val, reference, concMin);
                            var uObrAkuMax = FindUo(val, reference, concMax);

                            gradientPwr = (val.Conc - concMin) / (concMax - concMin) * (0.65 - 0.8) + 0.8;
                        }
                        else
                        {
                            if (val.Conc == concMax)
                            {
                                gradientPwr = 0.65;
                            }

                            if (val.Conc == concMin)
                            {
                                gradientPwr = 0.8;
                            }

                            // Concentrations outside [1, 50] get a NaN factor, and so a NaN limit.
                            if (val.Conc > 50 | val.Conc < 1)
                            {
                                gradientPwr = double.NaN;
                            }
                        }

                        // Nonlinear detectors measure the spread of raw responses at equal
                        // concentration.
                        valueMax = val.RespCol.Max();
                        valueMin = val.RespCol.Min();
                        valueSum = val.RespCol.Sum()/val.RespCol.Count;
                    }

                    val.ValuePairRkjNorm = gradientPwr*uObrAku;
                    // The spread is range over mean in percent: ratios 0.010, 0.011 and 0.0105
                    // give 100·0.001/0.0105 ≈ 9.52.
                    val.ValuePairRkj = 100*(valueMax - valueMin)/valueSum;

                    var value = MetrologicalChMassConcConst
                        .FirstOrDefault(r => IsRefSynonim2(reference, val.Name.ToLower(), r.Key.ToLower()));
                    // Only table components with a nonzero concentration that has fewer than three
                    // replicates are listed.
                    if (value.Key != null & value.Value != null && (val.ConcCount < 3 && val.Conc != 0) )
                    {
                        p.ConcLessList.Add(val.Conc.ToString(CultureInfo.InvariantCulture));
                    }
                }

            }

            foreach (var p in peaks)
            {
                if (p.ConcLessList.Count > 0)
                {
                    p.ConcLessList = p.ConcLessList.Distinct().ToList();
                }
            }

            // Values are ordered numerically by concentration for display.
            foreach (var p in peaks)
            {
                p.Values = p.Values.OrderBy(c => c.Conc).ToList();
            }

            return peaks;
        }

        #endregion

        public static void CalculationUncertainties(List<PeakWrapper> usedPeaksFull, string round, CombineData data, ReferencePackage reference)
        {
            // For each peak, records the relative and absolute uncertainty of its standard
            // concentration and, when the normative table knows the component, the norm for its
            // concentration range. This method must run after CalcRegressionCoefficients, whose
            // closing call resets these extras.
            foreach (var uPf in usedPeaksFull)
            {
                uPf.Extras.AddOrSet(new Extra()
                {
                    Key = Gost34723InHandbook,
                    Group = "IH",
                    Value = false
                });

                // A zero standard concentration turns into NaN, so the relative uncertainty
                // becomes NaN instead of infinite.
                var conc = (!double.IsNaN(uPf.ConcStandard.Value) | uPf.ConcStandard.Value.IsNotNull()) & !uPf.ConcStandard.Value.IsZero()
                    ? uPf.ConcStandard.Value
                    : double.NaN;

                if (conc.IsZero()) conc = double.NaN;

                var delta = !double.IsNaN(uPf.ConcStandard.Delta) | uPf.ConcStandard.Delta.IsNotNull() | !uPf.ConcStandard.Delta.IsZero()
                    ? uPf.ConcStandard.Delta
                    : 0;

                // Relative uncertainty in percent: delta 0.2 at concentration 5 gives 4.
                var relUncert = (delta/conc)*100;

                uPf.Extras.AddOrSet(new Extra()
                {
                    Key = Id + UncertaintyRel,
                    Group = "UO",
                    Value = relUncert.ToString("F2")
                });

                uPf.Extras.AddOrSet(new Extra()
                {
                    Key = Id + UncertaintyRelFull,
                    Group = "UO",
                    Value = relUncert
                });


                uPf.Extras.AddOrSet(new Extra()
                {
                    Key = Id + UncertaintyAbs,
                    Group = "UA",
                    Value = delta.ToString("F3")
                });


                var uoNorm = Double.NaN;
                List<List<double>> uN = new List<List<double>>();


                var value =
                    ReqMetrChMassConcNominalConst.FirstOrDefault(
                        r =>
                            IsRefSynonim2(reference, uPf.Name.ToLower(), r.Key.ToLower()) ||
                            IsRefSynonim2(reference, uPf.Group.ToLower(), r.Key.ToLower()));

                // Components absent from the normative table keep the handbook flag false and
                // leave the norm extra as it was.
                if (value.Key == null || value.Value == null)
                {
                    continue;
                }
                
                uN = value.Value;
                if (uN.Count <= 0)
                {
                    continue;
                }

                uPf.Extras.AddOrSet(new Extra()
                {
                    Key = Gost34723InHandbook,
                    Group = "IH",
                    Value = true
                });

                // Closed ranges pick the norm: concentration 10 with row {2.0000001, 20, 4} gives
                // 4. A NaN concentration matches nothing and stores NaN.
                foreach (var conc1 in uN)
                {
                    if (conc >= conc1[0] & conc <= conc1[1])
                    {
                        uoNorm = conc1[2];
                    }
                }

                uPf.Extras.AddOrSet(new Extra()
                {
                    Key = Id + UncertaintyNorm,
                    Group = "UN",
                    Value = uoNorm
                });
            }
        }

        #region CalculateGradients
        public static void CalcRegressionCoefficients(GostP53367Settings settingsGost, List<GradKoeffsWrapper> gradKoeffsWrapper, List<Chromatogram.Model.Chromatogram> allChroms, List<PeakWrapper> usedPeaksFull, List<PeakWrapper> usedPeaks, ref List<string> usedPeaksFullString, bool needLinearCalc)
        {
            // Every peak is checked against every chromatogram, and a peak with no match keeps its
            // earlier Gost34723Vol.
            foreach (var uPf in usedPeaksFull)
            {
                foreach (var c in allChroms)
                {
                    // A chromatogram with the same number and the same analysis date sets the
                    // volume; the last match wins.
                    if (c.Number == uPf.ChromNumber & c.AnalyseDate == uPf.ChromDate)
                    {
                        uPf.Extras.AddOrSet(new Extra()
                        {
                            Key = Gost34723Vol,
                            Group = "V",
                            Value = c.Sample.Volume.Value.ToString("R")
                        });
                    }
                }
            }

            // The caller's list is extended with these names and then replaced through the ref by
            // a deduplicated copy.
            usedPeaksFullString.AddRange(usedPeaksFull.Select(uPn => uPn.Name));
            usedPeaksFullString = usedPeaksFullString.Distinct().ToList();

            if (needLinearCalc)
            {
                // The linear coefficient is the mean of C·V/A over points with nonzero, non-NaN
                // concentration and response. Points (5, 2, 1000) and (10, 2, 1900) give ratios
                // 0.01 and 0.010526, averaging 0.010263.
                foreach (var grad in gradKoeffsWrapper)
                {
                    double calcBAndK = double.NaN;

                    var vies = new List<double>();

                    for (int i = 0; i < grad.Values.Count; i++)
                    {
                        if (!grad.Values[i].Conc.IsZeroOrNan() & !(grad.Values[i].Resp.IsZeroOrNan()))
                        {
                            var cLNorm = (grad.Values[i].Conc * grad.Values[i].Vol) / grad.Values[i].Resp;
                            vies.Add(cLNorm);
                        }
                    }

                    // If every point was skipped, vies is empty and the coefficient is NaN.
                    var valueMax = vies.Count > 0 ? vies.Max() : double.NaN;
                    var valueMin = vies.Count > 0 ? vies.Min() : double.NaN;
                    calcBAndK = vies.Sum() / vies.Count;
                    grad.Koeffs.Add(calcBAndK);
                }
            }
            else
            {
                

                // For the nonlinear case, points with nonzero concentration, volume and response
                // are grouped by equal C·V, and their responses are averaged. PointD.CalcLinear
                // then fits lg(mean A) against lg(C·V).
                foreach (var grad in gradKoeffsWrapper)
                {
                    var X = new List<double> { };
                    var Y = new List<double> { };

                    var listConc = new List<double>();
                    var cWork = new List<double>();

                    foreach (var grads in grad.Values)
                    {
                        if (grads.Conc != 0 & grads.Vol != 0 & grads.Resp != 0)
                        {
                            listConc.Add(grads.Conc*grads.Vol);
                            cWork.Add(grads.Resp);
                        }
                    }

                    var list = listConc.Distinct().ToList();

                    
                    foreach (var c in list)
                    {
                        var cNow = new List<double>();
                        for (int index = 0; index < listConc.Count; index++)
                        {
                            if (c == listConc[index])
                            {
                                cNow.Add(cWork[index]);
                            }
                        }

                        // cNow is never empty, since each c was taken from listConc.
                        var average = cNow.Sum()/cNow.Count;
                        X.Add(Math.Log10(c));
                        Y.Add(Math.Log10(average));
                    }

                    var f = PointD.CalcLinear(X, Y);

                    X.Clear();
                    Y.Clear();
                    
                    listConc.Clear();
                    cWork.Clear();

                    // B is stored before K; Concentration and the equation text read them in that
                    // order.
                    grad.Koeffs.Add(f.B);
                    grad.Koeffs.Add(f.K);
                }
            }

            foreach (var grad in gradKoeffsWrapper)
            {
                // The settings rounding is turned into exponential notation, so "F3" or "G3"
                // becomes "E3".
                var roundingForPoint = settingsGost.Round;
                roundingForPoint = roundingForPoint.Replace("F", "E");
                roundingForPoint = roundingForPoint.Replace("G", "E");

                string koefForC;
                string koefForA;
                if (needLinearCalc)
                {
                    string calcBAndKForLine = "";

                    if (grad.Koeffs[0] >= 0)
                    {
                        calcBAndKForLine = grad.Koeffs[0].ToString(roundingForPoint);
                    }
                    else
                    {
                        calcBAndKForLine = " - " + grad.Koeffs[0].ToString(roundingForPoint);
                    }

                    // A NaN coefficient is shown as "-" instead of an equation.
                    if (double.IsNaN(grad.Koeffs[0]))
                    {
                        koefForC = "-";
                    }
                    else
                    {
                        koefForC = string.Concat("C = ", calcBAndKForLine, " ∙ A/q"); 
                    }
                   
                    grad.Equation.Add(koefForC);
                }
                else
                {
                    // B gets an explicit "+" when nonnegative, since it is appended after the
                    // logarithm term.
                    string calcBForPoint = grad.Koeffs[0] >= 0 ? "+"+grad.Koeffs[0].ToString(roundingForPoint) : grad.Koeffs[0].ToString(roundingForPoint);
                    string calcKForPoint = grad.Koeffs[1] >= 0 ? grad.Koeffs[1].ToString(roundingForPoint) : " - " + grad.Koeffs[1].ToString(roundingForPoint);
                    string calcTenPowB = Math.Pow(10, grad.Koeffs[0]).ToString(roundingForPoint);

                    if (double.IsNaN(grad.Koeffs[0]) | double.IsNaN(grad.Koeffs[1]))
                    {
                        koefForC = "-";
                        koefForA = "-";
                    }
                    else
                    {
                        koefForC = "A =" + calcTenPowB + " ∙ (C∙q)^" + calcKForPoint;
                        koefForA = "Lg(A) =" + calcKForPoint + "∙Lg(C∙q)" + calcBForPoint;
                    }

                    // The power form is stored first and the logarithmic form second.
                    grad.Equation.Add(koefForC);
                    grad.Equation.Add(koefForA);
                }

                

            }
            // Overwrites Gost34723Vol with the double volume and resets the norm and relative
            // uncertainty extras of every used peak to NaN.
            GetAdditionalExtrasExpressions(usedPeaksFull, allChroms);
        }
        #endregion
        #region Helpers

        private static double MyConvert(object str)
        {
            var value = double.NaN;
            try
            {
                value = Convert.ToDouble(str);
            }
            catch (Exception) {}

            return value;
        }

        public static bool IsRefSynonim2(ReferencePackage reference, string name1, string name2)
        {
            // Without a component list this returns false even for identical names, since the
            // check comes before the equality test.
            var components = reference.Components;
            if (components == null) return false;

            // Formula-like strings written with Cyrillic С, Н or О are switched to the Latin
            // letters, so "СО2" compares equal to "CO2".
            if (Regex.IsMatch(name1, @"[СНО][НО0-9]+"))
                name1 = name1.Replace("С", "C").Replace("Н", "H").Replace("О", "O");
            if (Regex.IsMatch(name2, @"[СНО][НО0-9]+"))
                name2 = name2.Replace("С", "C").Replace("Н", "H").Replace("О", "O");

            if (string.Equals(name1, name2, StringComparison.CurrentCultureIgnoreCase)) return true;

            // Only the first component listing name1 is searched for name2.
            var find = components.FirstOrDefault(c => c.Names.Any(n => string.Equals(n, name1, StringComparison.InvariantCultureIgnoreCase)));
            if (find == null) return false;

            return find.Names.Any(n => string.Equals(n, name2, StringComparison.CurrentCultureIgnoreCase));
        }

        public static void GetAdditionalExtrasExpressions(List<PeakWrapper> usedPeaks, List<Chromatogram.Model.Chromatogram> allChrss)
        {
            // For each peak, copies the volume of every chromatogram with the same number and
            // analysis date into both volume keys as a double. It then sets UncertaintyNorm and
            // UncertaintyRel to NaN, whatever they held.
            foreach (var uPf in usedPeaks)
            {
                foreach (var c in allChrss)
                {
                    if (c.Number == uPf.ChromNumber & c.AnalyseDate == uPf.ChromDate)
                    {
                        uPf.Extras.AddOrSet(new Extra()
                        {
                            Key = Gost34723Vol,
                            Group = "V",
                            Value = c.Sample.Volume.Value
                        });

                        uPf.Extras.AddOrSet(new Extra()
                        {
                            Key = Id + Volume,
                            Group = "V",
                            Value = c.Sample.Volume.Value
                        });
                    }
                }
                uPf.Extras.AddOrSet(new Extra()
                {
                    Key = Id + UncertaintyNorm,
                    Group = "UN",
                    Value = double.NaN
                });

                uPf.Extras.AddOrSet(new Extra()
                {
                    Key = Id + UncertaintyRel,
                    Group = "UO",
                    Value = double.NaN
                });
            }
        }

        private static List<double> GetCalibrationCoeffs(CalibrationFunction func)
        {
            var list = new List<double>();

            // The loop body runs once; the breaks only end the type checks early. A polynomial
            // gives all its K values, an average or tabular function gives one, and any other type
            // gives an empty list.
            while (true)
            {
                var polynomial = func as PolynomialCalibrationFunction;
                if (polynomial != null)
                {
                    list.AddRange(polynomial.K);
                    break;
                }

                var average = func as AverageCalibrationFunction;
                if (average != null)
                {
                    list.Add(average.K);
                    break;
                }

                var tabular = func as TabularCalibrationFunction;
                if (tabular != null)
                {
                    list.Add(tabular.K);
                }

                break;
            }

            return list;
        }

        public static List<GradKoeffsWrapper> GetGradKoeffsWrapper(List<PeakWrapper> usedPeaksFull)
        {
            // Builds one wrapper per distinct name, with a value for every chromatogram id in the
            // input. Chromatograms where the name has no peak get zero concentration, response and
            // volume and an empty detector, and the coefficient filters later skip them. When a
            // name appears twice in one chromatogram, the last peak wins; a NaN standard
            // concentration becomes 0.
            var gradKoeffsWrapper = new List<GradKoeffsWrapper>();

            var usedPeaksFullChromId = new List<string>();
            var usedPeaksFullString = new List<string>();
            foreach (var uPn in usedPeaksFull)
            {
                usedPeaksFullChromId.Add(uPn.ChromId);
                usedPeaksFullString.Add(uPn.Name);
            }
            usedPeaksFullString = usedPeaksFullString.Distinct().ToList();
            usedPeaksFullChromId = usedPeaksFullChromId.Distinct().ToList();

            foreach (var p in usedPeaksFullString)
            {
                var p2f = new GradKoeffsWrapper();
                p2f.Name = p;
                p2f.DetectorsAreNotEqual = false;
                p2f.DetectorsAreAllLinear = false;
                p2f.Equation = new List<string>();
                p2f.Koeffs = new List<double>();
                var val = new List<GradKoeffsValuesWrapper>();
                foreach (var chr in usedPeaksFullChromId)
                {
                    var det = "";
                    double conc = 0;
                    double resp = 0;
                    double vol = 0;

                    foreach (var uPf in usedPeaksFull)
                    {
                        if (uPf.Name == p & uPf.ChromId == chr)
                        {
                            det = uPf.Detector;
                            conc = double.IsNaN(uPf.ConcStandard.Value) ? 0 : uPf.ConcStandard.Value;
                            resp = uPf.Area;
                            vol = uPf.Volume;
                        }
                    }

                    val.Add(new GradKoeffsValuesWrapper
                    {
                        Name = p2f.Name,
                        ChromId = chr,
                        Detector = det,
                        Conc = conc,
                        Resp = resp,
                        Vol = vol
                    });
                }
                p2f.Values = val;
                gradKoeffsWrapper.Add(p2f);
            }

            foreach (var grad in gradKoeffsWrapper)
            {
                // Detectors are compared with the first value's detector. If that one is empty, no
                // difference is ever flagged.
                var detTest = grad.Values.FirstOrDefault().Detector;
                foreach (var val in grad.Values)
                {
                    if (val.Detector != "" && detTest != "")
                    {
                        if (val.Detector != detTest)
                        {
                            grad.DetectorsAreNotEqual = true;
                        }
                    }
                }
            }

            foreach (var grad in gradKoeffsWrapper)
            {
                if (!grad.DetectorsAreNotEqual)
                {
                    // A name whose detectors agree counts as all-linear when the first detector is
                    // neither PFD nor PPFD.
                    var detTest = grad.Values.FirstOrDefault().Detector;
                    if (!(detTest.ToLower().Contains(Resources.Gost34723DetectorPFD.ToLower()) | detTest.ToLower().Contains(Resources.Gost34723DetectorPPFD.ToLower())))
                    {
                        grad.DetectorsAreAllLinear = true;
                    }
                }
            }
            return gradKoeffsWrapper;
        }
        #endregion
    }
}
