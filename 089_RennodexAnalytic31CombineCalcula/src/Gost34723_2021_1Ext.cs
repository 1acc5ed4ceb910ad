using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Rennodex.Analytic31.Combine.Base;
using Rennodex.Analytic31.Combine.Properties;
using Rennodex.Analytic31.CommonClasses;
using Rennodex.Chromatogram.Model;
using Rennodex.Chromatogram.Model.Helpers;
using Rennodex.Reference;
using Rennodex.ReportHelper;

namespace Rennodex.Analytic31.Combine.Calculations
{
    using Chromatogram = Rennodex.Chromatogram.Model.Chromatogram;

    /// <summary>
    /// All members are static, so the class is used without an instance; the only shared fields are
    /// the constant key parts and three read-only lookup tables keyed by component name.
    /// </summary>
    public class Gost34723_2021_1ext
    {
        
        /// <summary>
        /// Prefix joined to most key suffixes below, e.g. Id + NoiseConst gives the Extras key
        /// "Gost34723_2021_1Noise"; Gost34723Vol and Gost34723InHandbook are used as keys without
        /// it.
        /// </summary>
        public const string Id = "Gost34723_2021_1";
        public const int Version = 1;
        #region const

        /// <summary>
        /// Suffixes and Group names for values kept in PeakWrapper.Extras: ConcFind holds the
        /// per-peak concentration, Samples the channel samples, Volume the sample volume.
        /// </summary>
        private const string ConcFind = "ConcFind";
        private const string Samples = "Samples";
        private const string Volume = "Volume";

        /// <summary>
        /// Read as a bare key, not Id-prefixed, in GetReportWrappers1, with true as the fallback.
        /// </summary>
        private const string Gost34723InHandbook = "Gost34723_2021InHandBook";
        /// <summary>
        /// UncertaintyAbs and UncertaintyRel hold text formatted by CalculationUncertainties and
        /// UncertaintyNorm the normative limit; GetAdditionalExtrasExpressions overwrites
        /// UncertaintyRel and UncertaintyNorm with NaN.
        /// </summary>
        private const string UncertaintyAbs = "UncertaintyAbs";
        private const string UncertaintyRel = "UncertaintyRel";
        private const string UncertaintyNorm = "UncertaintyNorm";

        /// <summary>
        /// Bare key for the sample volume written by GetAdditionalExtrasExpressions;
        /// GetReportWrappers1 and CalcRelativeDiscrepancy read it with First, which throws when it
        /// was never written. UncertaintyRelFull keeps the unrounded relative value as a double.
        /// </summary>
        private const string Gost34723Vol = "Gost34723_2021Vol";
        private const string UncertaintyRelFull = "UncertaintyRelFull";

        /// <summary>
        /// InHandBook flags presence in the normative table, MolarMass, Thiol and Formula are read
        /// from peaks in SulfurContainingComponents, and Noise, SignalNoiseCalc, NoiseIntervalConst
        /// and CminRDiConst are written by SignalNoiseCalcFunction; SulfurCalc is compared with
        /// currentCalcString.
        /// </summary>
        private const string InHandBook = "InHandBook";
        private const string CurrentCalcSulfur = "SulfurCalc";
        private const string MolarMass = "MolarMass";
        private const string NoiseConst = "Noise";
        private const string SignalNoiseCalcConst = "SignalNoiseCalc";
        private const string NoiseIntervalConst = "NoiseIntervalConst";
        private const string CminRDiConst = "CminRDiConst";
        private const string ThiolConst = "Thiol";
        private const string FormulaConst = "Formula";
        #endregion

        /// <summary>
        /// Working concentration ranges per component: each inner list is [low, high], tested
        /// inclusively against the mean concentration, and its row index pairs with the same row in
        /// MetrologicalChUoConst. Lower bounds such as 10.0000001 keep adjacent ranges from sharing
        /// an endpoint, so a value of exactly 10 falls only into the first range.
        /// </summary>
        static readonly Dictionary<string, List<List<double>>> MetrologicalChMassConcConst = new Dictionary<string, List<List<double>>> {
                {
                    "сульфид водорода",
                    new List<List<double>> {
                            new List<double> { 1, 10 },
                            new List<double> { 10.0000001, 50 }
                        }
                },
                {
                    "карбонилсульфид",
                    new List<List<double>> {
                            new List<double> { 1, 50.0 }
                        }
                },
                {
                    "метилмеркаптан",
                    new List<List<double>> {
                            new List<double> { 1, 50.0 }
                        }
                },
                {
                    "этилмеркаптан",
                    new List<List<double>> {
                            new List<double> { 1, 50.0 }
                        }
                },
                {
                    "изопропилмеркаптан",
                    new List<List<double>> {
                            new List<double> { 1, 50.0 }
                        }
                },
                {
                    "трет-бутилмеркаптан",
                    new List<List<double>> {
                            new List<double> { 1, 50.0 }
                        }
                },
                {
                    "пропилмеркаптан",
                    new List<List<double>> {
                            new List<double> { 1, 50.0 }
                        }
                },
                {
                    "изобутилмеркаптан",
                    new List<List<double>> {
                            new List<double> { 1, 50.0 }
                        }
                },
                {
                    "втор-бутилмеркаптан",
                    new List<List<double>> {
                            new List<double> { 1, 50.0 }
                        }
                },
                {
                    "бутилмеркаптан",
                    new List<List<double>> {
                            new List<double> { 1, 50.0 }
                        }
                }
            };

        /// <summary>
        /// Terms [a, b] of the relative uncertainty a − b·C for the range with the same index in
        /// MetrologicalChMassConcConst. For the single-range entries, C = 20 gives 30 − 0.2·20 =
        /// 26. The second row of the first entry, {15, 15}, goes negative for any C above 1 (C = 20
        /// gives −285); SulfurContainingComponents and FindUo substitute 15 for the
        /// hydrogen-sulfide synonym.
        /// </summary>
        static readonly Dictionary<string, List<List<double>>> MetrologicalChUoConst = new Dictionary<string, List<List<double>>> {
                {
                    "сульфид водорода",
                    new List<List<double>> {
                            new List<double> { 30, 1.5 },
                            new List<double> { 15, 15 }
                        }
                },
                {
                    "карбонилсульфид",
                    new List<List<double>> {
                            new List<double> { 30, 0.2 }
                        }
                },
                {
                    "метилмеркаптан",
                    new List<List<double>> {
                            new List<double> { 30, 0.2 }
                        }
                },
                {
                    "этилмеркаптан",
                    new List<List<double>> {
                            new List<double> { 30, 0.2 }
                        }
                },
                {
                    "изопропилмеркаптан",
                    new List<List<double>> {
                            new List<double> { 30, 0.2 }
                        }
                },
                {
                    "трет-бутилмеркаптан",
                    new List<List<double>> {
                            new List<double> { 30, 0.2 }
                        }
                },
                {
                    "пропилмеркаптан",
                    new List<List<double>> {
                            new List<double> { 30, 0.2 }
                        }
                },
                {
                    "изобутилмеркаптан",
                    new List<List<double>> {
                            new List<double> { 30, 0.2 }
                        }
                },
                {
                    "втор-бутилмеркаптан",
                    new List<List<double>> {
                            new List<double> { 30, 0.2 }
                        }
                },
                {
                    "бутилмеркаптан",
                    new List<List<double>> {
                            new List<double> { 30, 0.2 }
                        }
                }
            };

        /// <summary>
        /// Normative rows [low, high, limit] per component. CalculationUncertainties takes the
        /// limit of the row with low ≤ C ≤ high, e.g. C = 10 in the first entry hits {1.40000001,
        /// 14.0, 4.0} and yields 4.0; GetReportWrappers1 only checks whether C lies in (low, high]
        /// of some row to decide if the result is normalized.
        /// </summary>
        static readonly Dictionary<string, List<List<double>>> ReqMetrChMassConcNominalConst = new Dictionary<string, List<List<double>>> {
                {
                    "сульфид водорода",
                    new List<List<double>> {
                            new List<double> { 1, 1.4, 5.0 },
                            new List<double> { 1.40000001, 14.0, 4.0 },
                            new List<double> { 14.0000001, 50.0, 2.5 }
                        }
                },
                {
                    "карбонилсульфид",
                    new List<List<double>> {
                            new List<double> { 1, 1.25, 10.0 },
                            new List<double> { 1.250000001, 2.5, 5.0 },
                            new List<double> { 2.50000001, 25.0, 4.0 },
                            new List<double> { 25.0000001, 50.0, 2.5 }
                        }
                },
                {
                    "метилмеркаптан",
                    new List<List<double>> {
                            new List<double> { 1, 2.0, 10.0 },
                            new List<double> { 2.0000001, 20.0, 4.0 },
                            new List<double> { 20.0000001, 50.0, 2.5 }
                        }
                },
                {
                    "этилмеркаптан",
                    new List<List<double>> {
                            new List<double> { 1, 1.3, 10.0 },
                            new List<double> { 1.30000001, 2.6, 5.0 },
                            new List<double> { 2.60000001, 26.0, 4.0 },
                            new List<double> { 26.0000001, 50.0, 2.5 }
                        }
                },
                {
                    "изопропилмеркаптан",
                    new List<List<double>> {
                            new List<double> { 1, 1.6, 10.0 },
                            new List<double> { 1.60000001, 3.2, 5.0 },
                            new List<double> { 3.20000001, 32.0, 4.0 },
                            new List<double> { 32.0000001, 50.0, 2.5 }
                        }
                },
                {
                    "трет-бутилмеркаптан",
                    new List<List<double>> {
                            new List<double> { 1, 1.9, 10.0 },
                            new List<double> { 1.90000001, 3.8, 5.0 },
                            new List<double> { 3.80000001, 38.0, 4.0 },
                            new List<double> { 38.0000001, 50.0, 2.5 }
                        }
                },
                {
                    "пропилмеркаптан",
                    new List<List<double>> {
                            new List<double> { 1, 1.6, 10.0 },
                            new List<double> { 1.60000001, 3.2, 5.0 },
                            new List<double> { 3.20000001, 32.0, 4.0 },
                            new List<double> { 32.0000001, 50.0, 2.5 },
                        }
                },
                {
                    "изобутилмеркаптан",
                    new List<List<double>> {
                            new List<double> { 1, 1.9, 10.0 },
                            new List<double> { 1.90000001, 3.8, 5.0 },
                            new List<double> { 3.80000001, 38.0, 4.0 },
                            new List<double> { 38.0000001, 50.0, 2.5 },
                        }
                },
                {
                    "втор-бутилмеркаптан",
                    new List<List<double>> {
                            new List<double> { 1, 1.9, 10.0 },
                            new List<double> { 1.90000001, 3.8, 5.0 },
                            new List<double> { 3.80000001, 38.0, 4.0 },
                            new List<double> { 38.0000001, 50.0, 2.5 },
                        }
                },
                {
                    "бутилмеркаптан",
                    new List<List<double>> {
                            new List<double> { 1, 1.9, 10.0 },
                            new List<double> { 1.90000001, 3.8, 5.0 },
                            new List<double> { 3.80000001, 38.0, 4.0 },
                            new List<double> { 38.0000001, 50.0, 2.5 },
                        }
                }
            };

        #region New Preliminary work 03032014

        /// <summary>
        /// Compares calibration coefficients of each component between consecutive chromatograms in
        /// AllChromatograms order and returns the formatted resource message listing every
        /// component whose coefficients differ, or an empty string when none do. Only neighbours
        /// are compared, so a change from chromatogram 1 to 3 shows up through 1→2 or 2→3. A
        /// component absent from the next chromatogram is skipped rather than reported.
        /// </summary>
        public static string EqualCalibrationCheck(CombineData data, List<PeakWrapper> allIndividualPeaks)
        {
            string ret = "";
            List<string> gradCompars = new List<string>();
            List<GradCheckMain> grads = new List<GradCheckMain>();
            // One group per chromatogram, matched to peaks by Number alone; two chromatograms with
            // the same number both collect the peaks of either.
            foreach (Chromatogram chrom in data.Package.AllChromatograms.ToList())
                grads.Add(new GradCheckMain
                              {
                                  Chrom = chrom.Number,
                                  GradCheckComponents = new List<GradCheckComponents>()
                              });
            string name;
            PolynomialCalibrationFunction polinom;

            List<double> k;
            foreach (GradCheckMain grad in grads)

            {
                foreach (PeakWrapper peakWrapper in allIndividualPeaks)
                    if (grad.Chrom == peakWrapper.ChromNumber)
                    {
                        name = peakWrapper.Name;
                        polinom = peakWrapper.Function as PolynomialCalibrationFunction;
                        //in case there is at least one peak, which function is not a polinom
                        k = new List<double>();
                        // Non-polynomial functions leave an empty list: against a polynomial the
                        // lengths differ and the name is reported, while two non-polynomial
                        // functions compare as equal.
                        if (polinom != null) k = polinom.K.ToList(); //or take zero as unecceptable grad

                        grad.GradCheckComponents.Add(new GradCheckComponents
                                                         {
                                                             Name = name,
                                                             Function = polinom,
                                                             Coeffs = k
                                                         });
                    }
                //alphabetical order.polinoms cannot be not in alphabetical order, we have gradgrading procedure
                grad.GradCheckComponents = grad.GradCheckComponents.OrderBy(n => n.Name).ToList();
            }

            int i;
            List<double> coefs1;
            List<double> coefs2;
            // The outer index walks chromatograms, the inner index the name-sorted components of
            // chromatogram i.
            for (i = 0; i < grads.Count; i++)
                for (int j = 0; j < grads[i].GradCheckComponents.Count; j++)
                {
                    // The last chromatogram has no successor to compare with.
                    if (i == grads.Count - 1)
                        continue;

                    coefs1 = grads[i].GradCheckComponents[j].Coeffs;
                    // Lookup by name, not by position j, because the next chromatogram may hold a
                    // different set of components.
                    var next = grads[i + 1].GradCheckComponents.FirstOrDefault(c => c.Name == grads[i].GradCheckComponents[j].Name);
                    if (next == null)
                        continue;
                    coefs2 = next.Coeffs;
                    // Coefficients must match exactly in count and value; e.g. [1.0, 2.5] against
                    // [1.0, 2.5000001] reports the name. Each differing coefficient adds the name
                    // once, and Distinct below collapses the repeats.
                    if (coefs1.Count == coefs2.Count)
                    {
                        for (int k1 = 0; k1 < coefs1.Count; k1++)
                            if (coefs1[k1] != coefs2[k1])
                                gradCompars.Add(grads[i].GradCheckComponents[j].Name);
                    }
                    else
                    {
                        gradCompars.Add(grads[i].GradCheckComponents[j].Name);
                    }
                }

            // Names are joined with ", " after Distinct, e.g. "A, B", and placed into the resource
            // format string.
            if (gradCompars.Count > 0)
                ret = string.Format(Resources.Gost34723DifferentCaqlibrationPeaks,
                                    string.Join(", ", gradCompars.Distinct().ToList()));
            return ret;
        }


        /// <summary>
        /// Computes a per-peak signal-to-noise (S/N) value and a detection value from the noise of
        /// the zero-signal chromatogram and each peak's height and standard concentration, stores
        /// both in the peak's Extras, and returns per-component averages. When every standard
        /// concentration is zero, or every noise is missing or zero, it sets the matching ref
        /// message and returns an empty list. The ref strings are only ever assigned, never
        /// cleared.
        /// </summary>
        public static List<PeakSignalNoiseWrapper_1>
            SignalNoiseCalcFunction(List<Chromatogram> chromsEvaluateOMR, Chromatogram chromZeroSignal,
                                    CombineSettings settings, bool isCalcPeaks, ref string noConcStr, ref string noNoisestr)
        {
            // Peaks come from DataPreparation.GetAllPeaks; compNames keeps one entry per component
            // name for the averaging at the end.
            List<PeakWrapper> allPeaks = DataPreparation.GetAllPeaks(chromsEvaluateOMR, settings);
            List<string> compNames = new List<string>();
            foreach (PeakWrapper peak in allPeaks)
            {
                compNames.Add(peak.Name);
            }
            compNames = compNames.Distinct().ToList();
            List<ChrSignalNoiseWrapper_1> cshm = new List<ChrSignalNoiseWrapper_1>();
            // Noise is attached to every peak whose Detector equals a channel name of the
            // zero-signal chromatogram; peaks with no such channel get no Noise extra and read
            // back as NaN below.
            foreach (Channel channel in chromZeroSignal.Channels)
            {
               
                foreach (PeakWrapper peakex in allPeaks)
                {
                    if (channel.Name == peakex.Detector )
                    {
                        // NoiseVoltage is scaled by 1000 here; peaks whose detector contains the
                        // Gost34723DTP resource text get another factor of 1000 later, 1e6 in
                        // total.
                        double noise = Convert.ToDouble(channel.Samples.Calculation.NoiseVoltage*1000);
                            peakex.Extras.AddOrSet(new Extra
                                                       {
                                                           Key = Id + NoiseConst,
                                                           Group = NoiseConst,
                                                           Value = noise
                                                       });
                        // Noise window as text with three decimals, e.g. "1.250 - 3.500".
                        string interval = channel.Samples.Calculation.StartTime.ToString("F3") + " - " +
                                          channel.Samples.Calculation.EndTime.ToString("F3");
                        peakex.Extras.AddOrSet(new Extra
                        {
                            Key = Id + NoiseIntervalConst,
                            Group = NoiseIntervalConst,
                            Value = interval
                        });
                    }
                }
            }
            // One bucket per evaluated chromatogram; peaks are later matched to buckets by
            // ChromId, so a peak whose chromatogram is not in chromsEvaluateOMR drops out of every
            // later step.
            foreach (Chromatogram chrom in chromsEvaluateOMR)
            {
                cshm.Add(new ChrSignalNoiseWrapper_1
                             {
                                 ChromId = chrom.GetId(),
                                 Peaks = new List<PeakWrapper>()
                             });
 

            }

            foreach (PeakWrapper peakWrapper in allPeaks)
            {
                foreach (ChrSignalNoiseWrapper_1 chromSignalNoise in cshm)
                {
                    if (peakWrapper.ChromId == chromSignalNoise.ChromId )
                    {
                        chromSignalNoise.Peaks.Add(peakWrapper);
                    }
                }
            }

            // All is true on an empty sequence, so with no peaks at all both flags are true, the
            // concentration message is set and an empty list is returned.
            bool concStandardZero = cshm.All(peaks => peaks.Peaks.All(c => c.ConcStandard.Value == 0.0));
            // A peak counts as noiseless when its Noise extra is missing (NaN fallback) or exactly
            // zero; the non-short-circuit | evaluates both lookups.
            bool noiseZero = cshm.All(peaks => peaks.Peaks.All(n => double.IsNaN(n.Extras.GetExtraValue<double>(
                Gost34723_2021_1ext.Id + Gost34723_2021_1ext.NoiseConst, double.NaN)) | n.Extras.GetExtraValue<double>(
                Gost34723_2021_1ext.Id + Gost34723_2021_1ext.NoiseConst, double.NaN) == 0.0));

            // The concentration message takes precedence; the noise message is set only when some
            // standard concentration is nonzero.
            if (concStandardZero) noConcStr = Resources.Gost34723NoConcForSN;
            else if ( noiseZero ) noNoisestr = Resources.Gost34723NoNoise;

            if (concStandardZero || noiseZero)
            {
                return new List<PeakSignalNoiseWrapper_1>();
            }


            foreach (ChrSignalNoiseWrapper_1 chromSignalNoise in cshm)
            {
                foreach (PeakWrapper peak in chromSignalNoise.Peaks)
                {
                    double sn = double.NaN;
                    double noise = peak.Extras.GetExtraValue<double>(Gost34723_2021_1ext.Id + Gost34723_2021_1ext.NoiseConst,
                                                              double.NaN);
                    double concStandard = peak.ConcStandard.Value;
                    // A zero standard concentration becomes NaN so that S/N and the detection
                    // value come out NaN instead of infinite or zero.
                    if (concStandard == 0.0 ) concStandard = double.NaN;
                   
                    double cmindi = double.NaN;

                    if (peak.Detector.ToLower().Contains(Resources.Gost34723DTP.ToLower()))
                    {
                        noise = noise*1000;
                    }

                    // Detectors whose name contains the PFD or PPFD resource text are treated as
                    // quadratic in concentration: S/N = H/(noise·C²) and detection value =
                    // √(5·noise·C²/H). With H = 200, noise = 2, C = 10 that gives S/N = 1 and √5 ≈
                    // 2.236.
                    if (peak.Detector.ToLower().Contains(Resources.Gost34723DetectorPFD.ToLower()) | peak.Detector.ToLower().Contains(Resources.Gost34723DetectorPPFD.ToLower()))
                    {
                        sn = peak.Height*1.0 / (noise * (concStandard * concStandard));
                         cmindi = Math.Sqrt(5.0*noise * (concStandard * concStandard) / peak.Height);
                    }
                    else
                    {
                        // Other detectors are treated as linear: S/N = H/(noise·C) and detection
                        // value = 5·noise·C/H; H = 200, noise = 2, C = 10 gives S/N = 10 and 0.5.
                        sn = peak.Height*1.0/(noise*concStandard);
                        cmindi = 5.0*noise*concStandard/peak.Height;
                    }

                    // With isCalcPeaks the stored S/N is plain height over noise (200/2 = 100 in
                    // the example above), while the detection value keeps the concentration-based
                    // formula.
                    if (isCalcPeaks) sn = peak.Height / noise;
                    peak.Extras.AddOrSet(new Extra
                                             {
                                                 Key = Id + SignalNoiseCalcConst,
                                                 Group = SignalNoiseCalcConst,
                                                 Value = sn
                                             });

                    peak.Extras.AddOrSet(new Extra
                    {
                        Key = Id + CminRDiConst,
                        Group = CminRDiConst,
                        Value = cmindi
                    });
                }
            }
            // The per-name averages start at zero and sum over all chromatograms before dividing
            // by the number of peaks collected.
            List<PeakSignalNoiseWrapper_1> arrLastPeakSignalNoiseWrapper = new List<PeakSignalNoiseWrapper_1>();
            foreach (string name in compNames)
            {
                arrLastPeakSignalNoiseWrapper.Add(new PeakSignalNoiseWrapper_1
                                                      {
                                                          Name = name,
                                                          SignalNoise = 0.0,
                                                          CminRDI = 0.0,
                                                          Peaks = new List<PeakWrapper>()
                                                      });
            }
            foreach (PeakSignalNoiseWrapper_1 peakSignalNoiseWrapper in arrLastPeakSignalNoiseWrapper)
            {
                foreach (ChrSignalNoiseWrapper_1 chromSignalNoise in cshm)
                {
                    foreach (PeakWrapper peakolo in chromSignalNoise.Peaks)
                    {
                        if (peakolo.Name == peakSignalNoiseWrapper.Name  )
                        {
                            // S/N falls back to NaN, so one missing value makes the component's
                            // average NaN. The detection value falls back to 0 and a NaN is also
                            // mapped to 0, so such peaks still count in the divisor: 0.5 and NaN
                            // average to 0.25.
                            double signalNoise = peakolo.Extras.GetExtraValue<double>(Gost34723_2021_1ext.Id + Gost34723_2021_1ext.SignalNoiseCalcConst, double.NaN);
                            double csh = peakolo.Extras.GetExtraValue<double>(Gost34723_2021_1ext.Id + Gost34723_2021_1ext.CminRDiConst,0);
                            peakSignalNoiseWrapper.Peaks.Add(peakolo);
                            peakSignalNoiseWrapper.SignalNoise += signalNoise;
                            if (double.IsNaN(csh))
                            {
                                csh = 0;
                            }
                            peakSignalNoiseWrapper.CminRDI += csh;
                        }
                    }
                }
                // If no peak of this name landed in a bucket the divisor is zero, and 0.0/0 yields
                // NaN rather than an exception.
                peakSignalNoiseWrapper.SignalNoise = peakSignalNoiseWrapper.SignalNoise/peakSignalNoiseWrapper.Peaks.Count;
                peakSignalNoiseWrapper.CminRDI = peakSignalNoiseWrapper.CminRDI / peakSignalNoiseWrapper.Peaks.Count;
            }
            return arrLastPeakSignalNoiseWrapper;
        }

        /// <summary>
        /// Attaches each channel's Samples to the peaks of the first chromatogram in
        /// AllChromatograms (matched by analysis date, number and detector) and returns that
        /// chromatogram's channels. The loop body runs only for i = 0, so peaks of later
        /// chromatograms get no Samples extra and the resolution helpers fall back to the Samples
        /// passed to them. An empty chromatogram list makes the index access throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static List<Channel> PreliminaryWork(CombineData data, List<PeakWrapper> allIndividualPeaks)
        {
            List<Channel> channelsCol = new List<Channel>();
            for (int i = 0; i < 1; i++) //for some reason, all channels must have the same samples 
            {
                Chromatogram chrom = data.Package.AllChromatograms.ToList()[i];
                foreach (Channel channel in chrom.Channels)
                {
                    foreach (PeakWrapper peak in allIndividualPeaks)
                    {
                        // The non-short-circuit & evaluates all three comparisons; all must hold.
                        if (   ( peak.ChromDate == chrom.AnalyseDate) & (peak.ChromNumber == chrom.Number) &
                            (peak.Detector == channel.Name))
                        {
                             
                            peak.Extras.AddOrSet(new Extra
                                                     {
                                                         Key = Id + Samples,
                                                         Group = Samples,
                                                         Value = channel.Samples
                                                     });
                        }
                    }
                    // Every channel is returned, whether or not any peak matched it.
                    channelsCol.Add(channel);
                }
            }
            return channelsCol;
        }

        /// <summary>
        /// Returns NoiseVoltage·1000 of the first channel whose name equals the peak's detector, or
        /// NaN when the peak is null, no channel matches, or the conversion throws.
        /// </summary>
        static double FindChannelInNoiseChr(Channels channels, PeakWrapper pks)
        {
            double noise = double.NaN;
            foreach (Channel channel in channels)
            {
                if (pks == null)
                {
                    continue;
                }
                if (channel.Name == pks.Detector)
                {
                    try
                    {
                        noise = Convert.ToDouble(channel.Samples.Calculation.NoiseVoltage * 1000);
                    }
                    catch (Exception ) { }
                    break;
                }
            }
            return noise;
        }

        /// <summary>
        /// Sums sulfur contributions over components and returns 32.065 times the sum. In mercaptan
        /// mode each mercaptan adds prim/M; otherwise each component adds prim/M times its count of
        /// sulfur atoms, read from the formula only when it is in the handbook and marked as
        /// sulfur. prim is 1 when the peak height exceeds five times the zero-signal noise and 0
        /// otherwise. The first object also gets its message cleared and a flag set, so
        /// sulfarsWrapper must not be empty.
        /// </summary>
        public static double RecalculationMercAndTotalSulfur(List<PeakObject_1> sulfarsWrapper, bool needMercaptan, List<Chromatogram> chromsZeroSignal)
        {
            double result = 0.0;
            Chromatogram zeroChrom = new Chromatogram();
            #region POStarts the calculations
            // The last zero-signal chromatogram supplies the noise; with an empty list it is null,
            // the noise lookup below throws inside the try and prim stays 1.
            zeroChrom = chromsZeroSignal.LastOrDefault();
            #endregion
            #region work with peaks

            List<PeakWrapper> prtst = new List<PeakWrapper>();
            #endregion
            #region calculate y

            const double x34 = 32.065;
            double molarMassH = 0.0;
            double all = 0.0;
            int rToM = 0;
            foreach (PeakObject_1 sulfar in sulfarsWrapper)
            {
                // Only the first peak of each component is inspected.
                PeakWrapper pw = sulfar.PeaksWrappers2.FirstOrDefault();

                if (needMercaptan)
                {
                    if (sulfar.InHandBook & sulfar.IsMercaptan)
                    {
                        rToM = 1;
                    }
                }
                else
                {
                    if (sulfar.InHandBook & sulfar.IsSulfur)
                    {
                        // Atom count from the formula: each 's' (any case) followed by a digit
                        // adds that digit, one followed by another character adds 1 because
                        // Convert.ToInt32 throws, and a trailing 's' adds 1 only if nothing was
                        // counted yet. "CS2" gives 2, "C2H6S" gives 1, "CH3SSCH3" gives 1 + 1 = 2.
                        // Only the single character after the 's' is read.
                        string formula = pw.Extras.GetExtraValue<string>(Gost34723_2021_1ext.Id + Gost34723_2021_1ext.FormulaConst, "");
                        if (formula != "")
                        {
                            for (int ch = 0; ch < formula.Length; ch++)
                            {
                                if (formula[ch].ToString().ToLower() == "s")
                                {
                                    if (ch != formula.Length - 1)
                                    {
                                        int nsd = 0;
                                        try
                                        {
                                            string digit = formula[ch + 1].ToString();
                                            nsd = Convert.ToInt32(digit);
                                            rToM += nsd;
                                        }
                                        catch (Exception)
                                        {
                                            rToM += 1;
                                        }
                                    }
                                    else
                                    {
                                        if(rToM ==0)rToM+=1;
                                    }
                                }
                            }
                        }
                    }
                }

                double prim = 1.0;

                try
                {
                    // A NaN noise makes chr0 NaN, the comparison false and prim 0; an exception
                    // anywhere in this block leaves prim at 1.
                    double pr = FindChannelInNoiseChr(zeroChrom.Channels, pw);

                    // Example: noise 0.4 gives a threshold of 2.0, so a height of 2.5 counts (prim
                    // = 1) and 1.8 does not (prim = 0).
                    double chr0 = pr * 5;

                    double peak = pw.Height;
                    prim = peak > chr0 ? 1 : 0;

                }
                catch
                {
                }

                // Example in sulfur mode: prim 1, M = 62.13 and two sulfur atoms add 2/62.13 ≈
                // 0.0322, and after the final multiplication 32.065·0.0322 ≈ 1.032.
                molarMassH = sulfar.MolarMassSulfar;
                if (needMercaptan)
                {
                    if (sulfar.IsMercaptan)
                        all += prim / (molarMassH);
                }
                else
                {
                    all += (prim / (molarMassH) * rToM);
                    // rToM is reset per component in sulfur mode so one formula's count does not
                    // carry into the next.
                    rToM = 0;
                }
                // 0/0 (prim 0 with a zero molar mass) yields NaN, which is dropped so it cannot
                // make the total NaN; prim 1 with M = 0 gives infinity and is kept.
                if (double.IsNaN(all))
                {
                    all = 0.0;
                }
                result += all;
                all = 0.0;
            }
            result = x34 * result;
            #endregion



            sulfarsWrapper.FirstOrDefault().noNoiseChromMessage = "";

            if (needMercaptan)
            {
                sulfarsWrapper.FirstOrDefault().noMercSUncert = true;
            }
            else
            {
                sulfarsWrapper.FirstOrDefault().noTotalSUncert = true;
            }

            return result;
        }


        /// <summary>
        /// Builds one PeakObject_1 per distinct component name from allIndividualPeaks and fills in
        /// molar mass, thiol flag, formula, calibration coefficients, range tables, mean area,
        /// per-peak and mean concentrations, min/max, relative and absolute uncertainty,
        /// repeatability and sulfur contributions. Aggregate mercaptan and total-sulfur
        /// uncertainties go onto the first object. Zeroed artificial objects are appended when
        /// there are no peaks or when hydrogen sulfide or carbonyl sulfide is absent; rangeErrors
        /// collects range messages.
        /// </summary>
        public static List<PeakObject_1> SulfurContainingComponents(List<PeakWrapper> allIndividualPeaks,
                                                                    List<PeakWrapper> usedPeaks, List<Chromatogram> allChrs,
                                                                    GostP53367Settings_1 settingsGost,
                                                                    CombineData data, ReferencePackage reference,
                                                                    List<GradKoeffsWrapper_1> gradKoeffsWrapper,
                                                                    bool needLinearCalc, List<string> rangeErrors)
        {
            List<string> allCompounsNames = new List<string>();
            foreach (PeakWrapper peakEx in allIndividualPeaks)
            {
                allCompounsNames.Add(peakEx.Name);
            }
            allCompounsNames = allCompounsNames.Distinct().ToList();
            //first conc ALL, after some recalculations only peaks from list 
            List<PeakObject_1> peaksObjects1 = new List<PeakObject_1>();
            if (allIndividualPeaks.Count > 0)
            {
                
                // Each individual peak takes the calibration function of the used peak with the
                // same name; with several used peaks of one name the last one wins.
                foreach (PeakWrapper usPeak in usedPeaks)
                {
                    foreach (PeakWrapper peakEx in allIndividualPeaks)
                    {
                        if (peakEx.Name == usPeak.Name)
                        {
                            peakEx.Function = usPeak.Function;
                        }
                    }
                }

                //preparing
                peaksObjects1 = allCompounsNames.Select(
                    upf => new PeakObject_1
                               {
                                   K = 0.0,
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
                                   CmidMerc = double.NaN,
                                   CommonSulfar = double.NaN,
                                   CommonSulfarAll = 0,
                                   IsMercaptan = false,
                                   IsSulfur = false,
                                   Uabs = Double.NaN,
                                   Urel = Double.NaN,
                                   Rc = Double.NaN,
                                   Rlim = double.NaN,
                                   Kmid = 0,
                                   MolarMassSulfar = 0,
                                   PeaksWrappers2 = new List<PeakWrapper>(),
                                   InHandBook = false,
                                   MetrologicalChUoTemp = new List<List<List<double>>>(),
                                   MetrologicalChMassConcTemp = new List<List<List<double>>>(),
                                   sUrelM = Double.NaN,
                                   sUrel = Double.NaN,
                                   sUabsM = Double.NaN,
                                   sUabs = Double.NaN,
                                   Acceptability = Resources.CommonAcceptable
                               }).ToList();
                //check in handbook
                foreach (PeakObject_1 peakObject in peaksObjects1)
                {
                    // A present molar mass marks the component as in the handbook, and a Thiol
                    // value other than "0" marks a thiol. Every peak of the name joins
                    // PeaksWrappers2, so each object holds at least one peak.
                    foreach (PeakWrapper peakEx in allIndividualPeaks)
                    {
                        if (peakObject.Name1 == peakEx.Name)
                        {
                            double molarMass = peakEx.Extras.GetExtraValue<double>(Id + MolarMass, double.NaN);
                            if (!double.IsNaN(molarMass))
                            {
                                peakObject.InHandBook = true;
                                peakObject.MolarMassSulfar = molarMass;
                            }
                            string resultS = peakEx.Extras.GetExtraValue<string>(Id + ThiolConst, "0");
                            if (resultS != null)
                            {
                                if (resultS.ToString() != "0")
                                {
                                    peakObject.IsThiol = true;
                                }
                            }
                            string rqe = peakEx.Extras.GetExtraValue<string>(Id + FormulaConst, "");
                            peakObject.Formula = rqe;
                            peakObject.PeaksWrappers2.Add(peakEx);
                        }
                    }
                }

                #region koefficients

                // In linear mode K is the single averaged factor from CalcRegressionCoefficients;
                // otherwise Koeffs keeps the [additive, multiplier] pair used by Concentration.
                if (needLinearCalc)
                {
                    foreach (PeakObject_1 peakObject in peaksObjects1)
                    {
                        foreach (GradKoeffsWrapper_1 gradKoeffs in gradKoeffsWrapper)
                        {
                            if (peakObject.Name1 == gradKoeffs.Name)
                            {
                                peakObject.K = gradKoeffs.Koeffs[0];
                            }
                        }
                    }
                }

                foreach (PeakObject_1 peakObject in peaksObjects1)
                {
                    foreach (GradKoeffsWrapper_1 gradKoeffs in gradKoeffsWrapper)
                    {
                        if (peakObject.Name1 == gradKoeffs.Name)
                        {
                            if (needLinearCalc)
                            {
                                peakObject.K = gradKoeffs.Koeffs[0];
                            }
                            else
                            {
                                // Koeffs is assigned the wrapper's list itself, not a copy, so
                                // later changes to either are seen by both.
                                peakObject.Koeffs = gradKoeffs.Koeffs;
                            }
                        }
                    }
                }
                #endregion

                foreach (PeakObject_1 pO in peaksObjects1)
                {
                    #region возможный рефакторинг
                    // Table match is by component name or by the first peak's Group, through
                    // reference synonyms. Dictionary.FirstOrDefault returns a default pair with a
                    // null Value when nothing matches; that null is still added, InTable1 stays
                    // false and the uncertainty branch later skips the object.
                    var mm =
                                MetrologicalChMassConcConst.FirstOrDefault(
                                    r =>
                                    pO.PeaksWrappers2.FirstOrDefault() != null &&
                                    (IsRefSynonim2(reference, pO.Name1, r.Key) ||
                                     IsRefSynonim2(reference, pO.PeaksWrappers2.FirstOrDefault().Group, r.Key)));
                    pO.MetrologicalChMassConcTemp.Add(mm.Value); 
                    if (mm.Value != null)
                    {
                        pO.InTable1 = true;
                    }

                    // Same predicate as above on the uncertainty table; the row indexes of both
                    // tables are used together below.
                    var mu =
                        MetrologicalChUoConst.FirstOrDefault(
                            r =>
                            pO.PeaksWrappers2.FirstOrDefault() != null &&
                            (IsRefSynonim2(reference, pO.Name1, r.Key) ||
                             IsRefSynonim2(reference, pO.PeaksWrappers2.FirstOrDefault().Group, r.Key)));
                    pO.MetrologicalChUoTemp.Add(mu.Value);
                    #endregion
                }


                //test
                foreach (PeakObject_1 peakObject in peaksObjects1)
                {
                    // Stores the sample volume under Id + Volume, which the concentration step
                    // reads with First and would otherwise throw on; it also resets
                    // UncertaintyNorm and UncertaintyRel to NaN.
                    GetAdditionalExtrasExpressions(peakObject.PeaksWrappers2, allChrs);
                    foreach (PeakWrapper peakEx in peakObject.PeaksWrappers2)
                    {
                        // Kmid is the mean peak area over all chromatograms; the divisor is at
                        // least one because each object received a peak above.
                        peakObject.Kmid += peakEx.Area;
                    }
                    peakObject.Kmid = peakObject.Kmid/peakObject.PeaksWrappers2.Count;
                }

                #region calc concentration

                foreach (PeakObject_1 peakObject in peaksObjects1)
                {
                    foreach (PeakWrapper peakEx in peakObject.PeaksWrappers2)
                    {
                       
                        // MyConvert yields NaN for a value that cannot be converted, so the
                        // concentration becomes NaN instead of throwing.
                        double volume = MyConvert(peakEx.Extras.First(e => e.Key == Id + Volume).Value);

                        double concentrationFirst = Concentration(peakEx.Area, volume, peakObject.K,
                            peakObject.Koeffs, needLinearCalc);
                        double sn = peakEx.Extras.GetExtraValue<double>(Id + SignalNoiseCalcConst, double.NaN);
                       
                        // Concentrations below 1 whose S/N is below 5 are set to zero; a missing
                        // S/N (NaN) fails the comparison and keeps the value. For example, 0.7
                        // with S/N 3 becomes 0, while 0.7 with no S/N stays 0.7.
                        if (concentrationFirst < 1 && sn < 5) concentrationFirst = 0.0;

                        peakEx.Extras.AddOrSet(new Extra
                                                   {
                                                       Key = Id + ConcFind,
                                                       Group = ConcFind,
                                                       Value = concentrationFirst
                                                   });
                    }
                }
                #endregion
                #region calc min max concentration

                foreach (PeakObject_1 peakObject in peaksObjects1)
                {
                    for (int i = 0; i < peakObject.PeaksWrappers2.Count; i++)
                    {
                        // Linear mode recomputes K·A/V from the peak's own Volume property instead
                        // of the stored ConcFind, so the zeroing above does not affect Cmid there;
                        // the other mode averages ConcFind with 1.0 as fallback.
                        if (needLinearCalc)
                        {
                            peakObject.Cmid += (peakObject.K * peakObject.PeaksWrappers2[i].Area/
                                                peakObject.PeaksWrappers2[i].Volume);
                        }
                        else
                        {
                            peakObject.Cmid +=
                                peakObject.PeaksWrappers2[i].Extras.GetExtraValue<double>(Id + ConcFind, 1.0);
                        }
                    }
                    peakObject.Cmid = peakObject.Cmid/peakObject.PeaksWrappers2.Count;
                }
                #endregion

                //calculations

                const double x34 = 32.065;
                double sUabsdZnametelSum = 0.0;
                double sUabsChisletelSum = 0.0;
                double sUrelMChisletelSum = 0.0;
                double sUrelMZnametelSum = 0.0;


                foreach (PeakObject_1 peakObject in peaksObjects1)
                {
                    if (peakObject.PeaksWrappers2.Count > 0)
                    {
                        // Spread of per-peak ConcFind values, used for Rc below.
                        peakObject.Cmax =
                            peakObject.PeaksWrappers2.Max(
                                c => c.Extras.GetExtraValue<double>(Id + ConcFind, 0.0));
                        peakObject.Cmin =
                            peakObject.PeaksWrappers2.Min(
                                c => c.Extras.GetExtraValue<double>(Id + ConcFind, 0.0));
                    }
                    else
                    {
                        peakObject.Cmax = double.NaN;
                        peakObject.Cmin = double.NaN;
                    }

                    // Mercaptan and sulfur flags are set only for components with a molar mass;
                    // the sulfur test is any 's' in the formula regardless of case.
                    if (peakObject.InHandBook)
                    {
                        if (peakObject.IsThiol)
                        {
                            peakObject.IsMercaptan = true;
                        }

                        if (peakObject.Formula.ToLower().Contains("s"))
                        {
                            peakObject.IsSulfur = true;
                        }
                        #region присвоение коэффициентов
                        // Urel needs both tables with at least one range. For each range
                        // containing Cmid (inclusive), Urel = a − b·Cmid; e.g. Cmid 20 in [1, 50]
                        // with {30, 0.2} gives 26. A Cmid below 1 matches no range and leaves Urel
                        // NaN.
                        if ((peakObject.MetrologicalChMassConcTemp != null & peakObject.MetrologicalChUoTemp != null) &&
                            (peakObject.MetrologicalChMassConcTemp.FirstOrDefault() != null & peakObject.MetrologicalChUoTemp.FirstOrDefault() != null))
                        {
                            if ((peakObject.MetrologicalChMassConcTemp.FirstOrDefault().Count > 0 & peakObject.MetrologicalChUoTemp.FirstOrDefault().Count > 0))
                            {
                                if (peakObject.Cmid < 1)
                                {
                                    peakObject.ConcLessThan1 = true;
                                }
                                if (peakObject.Cmid > 50)
                                {
                                    peakObject.ConcMoreThan50 = true;
                                }
                                for (int df = 0; df < peakObject.MetrologicalChMassConcTemp.FirstOrDefault().Count; df++)
                                {
                                   if (peakObject.Cmid >= peakObject.MetrologicalChMassConcTemp.FirstOrDefault()[df][0] &
                                    peakObject.Cmid <= peakObject.MetrologicalChMassConcTemp.FirstOrDefault()[df][1])
                                {
                                    peakObject.Urel = peakObject.MetrologicalChUoTemp.FirstOrDefault()[df][0] -
                                                      peakObject.MetrologicalChUoTemp.FirstOrDefault()[df][1] *
                                                      peakObject.Cmid;
                                    // In the second range the hydrogen-sulfide synonym gets a
                                    // fixed 15 in place of the formula value.
                                    if(df == 1)
                                        if (IsRefSynonim2(reference, peakObject.Name1, Resources.Gost34723HydrogenSulfide))
                                            peakObject.Urel = 15;
                                }

                                else
                                {
                                    // Above 50 no range matches; Urel becomes 15 for the
                                    // hydrogen-sulfide synonym and 20 otherwise, e.g. Cmid 60 for
                                    // a mercaptan gives 20.
                                    if (peakObject.ConcMoreThan50 )
                                    {
                                        if (IsRefSynonim2(reference, peakObject.Name1, Resources.Gost34723HydrogenSulfide)) peakObject.Urel = 15;
                                        else peakObject.Urel = 20;
                                        if (peakObject.Cmid < peakObject.MetrologicalChMassConcTemp.FirstOrDefault()[df][1])
                                        {
                                            peakObject.Urel = 0.0;
                                            rangeErrors.Add(Resources.Gost34723ConcLessRange);
                                        }
                                    }
                                }

                                }
                            }
                        }
                        #endregion
                    }

                    if (peakObject.IsMercaptan)
                    {
                        #region cmerc wo isnan

                        // Mercaptan sulfur: each component with Cmid ≥ 1 adds S = Cmid·32.065/M to
                        // the denominator and (Urel·S/100)² to the numerator. Cmid 10, M 48.11 and
                        // Urel 28 give S ≈ 6.665 and (1.866)² ≈ 3.48.
                        if (peakObject.Cmid >= 1)
                        {
                            double mercSulfur = peakObject.Cmid*x34/peakObject.MolarMassSulfar;
                            sUrelMZnametelSum += (mercSulfur);
                            double sUrelM_ = peakObject.Urel*mercSulfur/100;

                            double sUrelM_sqr = sUrelM_*sUrelM_;
                            sUrelMChisletelSum += (sUrelM_sqr);
                        }

                        #endregion
                    }
                    if (peakObject.Cmid >= 1 && peakObject.MolarMassSulfar > 0 && !double.IsNaN(peakObject.Urel))
                    {
                        // Same root-sum-square build-up for total sulfur, over components with
                        // Cmid ≥ 1, a molar mass and a relative uncertainty, including those not
                        // marked as sulfur.
                        double molSum = peakObject.Cmid*x34/peakObject.MolarMassSulfar;
                        sUabsdZnametelSum += (molSum);
                        // Absolute uncertainty from the relative one: Urel 26 % of Cmid 20 is 5.2.
                        peakObject.Uabs = peakObject.Urel * peakObject.Cmid / 100;
                        double nsd = peakObject.Urel*molSum/100;

                        double nsd45 = nsd*nsd;
                        sUabsChisletelSum += (nsd45);
                    }
                    if (peakObject.IsMercaptan)
                    {
                        if (peakObject.Cmid >= 1)
                        {
                            // CmidMerc keeps its NaN start value below Cmid 1, while CmidMercAll
                            // is always computed.
                            peakObject.CmidMerc = (peakObject.Cmid*x34/peakObject.MolarMassSulfar);

                        }
                        peakObject.CmidMercAll = (peakObject.Cmid * x34 / peakObject.MolarMassSulfar);
                        }
                        
                    
                    // Same split for total sulfur: CommonSulfar only from Cmid ≥ 1,
                    // CommonSulfarAll always; with M = 0 the division gives infinity or NaN.
                    if (peakObject.Cmid >= 1)
                    {
                        peakObject.CommonSulfar = peakObject.Cmid*x34/peakObject.MolarMassSulfar;
                    }
                    peakObject.CommonSulfarAll = peakObject.Cmid * x34 / peakObject.MolarMassSulfar;
                    // kq is 1 for 1 < Cmid ≤ 10 and 0.8 otherwise, including Cmid exactly 1; it
                    // becomes NaN when Cmid is outside [1, 50], so Rlim = kq·Urel is NaN there.
                    // Cmid 5 with Urel 29 gives Rlim 29; Cmid 20 with Urel 26 gives 20.8.
                    double kq = 0.8;
                    if (peakObject.Cmid > 1 & peakObject.Cmid <= 10)
                    {
                        kq = 1;
                    }
                    if (peakObject.Cmid > 10 & peakObject.Cmid <= 50)
                    {
                        kq = 0.8;
                    }
                    if (peakObject.ConcLessThan1 | peakObject.ConcMoreThan50)
                    {
                        kq = double.NaN;
                    }
                    peakObject.Rlim = kq*peakObject.Urel;
                    if (peakObject.PeaksWrappers2.Count >= 2)
                    {
                        // Repeatability as the range over the mean, in percent: Cmax 10.4, Cmin
                        // 9.6, Cmid 10 gives 8. With a single peak Rc keeps its NaN start value.
                        peakObject.Rc = (peakObject.Cmax - peakObject.Cmin)/peakObject.Cmid*100;
                    }
                }

                // Total-sulfur relative uncertainty: the square root of the summed squares, NaN
                // when the sum is NaN or within 1e-15 of zero, divided by the summed
                // contributions. Numerator terms 3.48 and 1.0 over contributions 6.665 and 5.0
                // give √4.48 ≈ 2.117 and 2.117·100/11.665 ≈ 18.1.
                sUabsChisletelSum = double.IsNaN(sUabsChisletelSum) |
                                    NumericExtension.IsZero(sUabsChisletelSum, 1.0E-15)
                                        ? double.NaN
                                        : Math.Sqrt(sUabsChisletelSum);
                double sUabs = sUabsChisletelSum*100/sUabsdZnametelSum;
                sUrelMChisletelSum = double.IsNaN(sUrelMChisletelSum) |
                                     NumericExtension.IsZero(sUabsChisletelSum, 1.0E-15)
                                         ? double.NaN
                                         : Math.Sqrt(sUrelMChisletelSum);
                double sUrelM = sUrelMChisletelSum*100/sUrelMZnametelSum;

                // The aggregate results are stored only on the first object of the list.
                peaksObjects1.FirstOrDefault().sUrelM = sUrelM;
                peaksObjects1.FirstOrDefault().sUrel = sUabs;
                peaksObjects1.FirstOrDefault().CommonMercaptanSulfur123 =
                    new DeltaValueRounded(sUrelMChisletelSum, sUabsChisletelSum, 0);
     
            }
            else
            {
                // With no individual peaks, only the two placeholder objects are built here, in
                // addition to any appended below.
                var sulfurNoPeaks = new List<string> {Resources.Gost34723HydrogenSulfide, Resources.Gost34723CarbonylSulfide};
                peaksObjects1 = NoPeaksCreateCollection(peaksObjects1, sulfurNoPeaks);
            }

            // Placeholders for hydrogen sulfide and carbonyl sulfide are appended when no object's
            // name is a synonym of them. IsRefSynonim2 returns false whenever reference.Components
            // is null, so in that case they are appended even when present, including a second
            // time after the no-peaks branch.
            bool hydrogenNotPeak = true;
            bool carbonylNotPeak = true;
            foreach (PeakObject_1 peakObject in peaksObjects1)
            {
                if (IsRefSynonim2(reference, peakObject.Name1, Resources.Gost34723HydrogenSulfide))
                {
                    hydrogenNotPeak = false;
                }
                if (IsRefSynonim2(reference, peakObject.Name1, Resources.Gost34723CarbonylSulfide))
                {
                    carbonylNotPeak = false;
                }
            }
            #region additionals

            if (hydrogenNotPeak)
            {
                var sulfurNoPeaks = new List<string> {Resources.Gost34723HydrogenSulfide};
                peaksObjects1 = NoPeaksCreateCollection(peaksObjects1, sulfurNoPeaks);
            }

            if (carbonylNotPeak)
            {
                var sulfurNoPeaks = new List<string> {Resources.Gost34723CarbonylSulfide};
                peaksObjects1 = NoPeaksCreateCollection(peaksObjects1, sulfurNoPeaks);
            }
            #endregion

            return peaksObjects1;
        }

        /// <summary>
        /// Appends zeroed objects flagged artificial, one per name, to the given list and returns
        /// that same list.
        /// </summary>
        public static List<PeakObject_1> NoPeaksCreateCollection(List<PeakObject_1> peaksObjects1, List<string> peaksNames)
        {
            foreach (string name in peaksNames)
            {
                peaksObjects1.Add(new PeakObject_1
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
        /// Log mode inverts Lg(A) = K1·Lg(C·q) + K0 with koefs = [K0, K1]: C = 10^((Lg A −
        /// K0)/K1)/V. A = 1000, K0 = 1, K1 = 2, V = 1 gives 10^1 = 10. Linear mode is k·A/V, e.g.
        /// 0.02·500/1 = 10. Fewer than two coefficients makes the index throw, which is caught and
        /// leaves NaN.
        /// </summary>
        static double Concentration(double responce, double volume, double k, List<double> koefs,
                                    bool needLinearCalc)
        {
            double concentration = double.NaN;
            if (!needLinearCalc)
            {
                try
                {
                    concentration = Math.Pow(10.0, (Math.Log10(responce) - koefs[0])/koefs[1])/volume;
                }
                catch (Exception){ }
            }
            else
            {
                concentration = k*responce/volume;
            }
            return concentration;
        }

        #endregion

        #region res
        /// <summary>
        /// Pairs each component with the next name in a channel-ordered list and averages the
        /// resolution between them over chromatograms. Names are grouped by detector, channels with
        /// more names come first, and the names are concatenated and deduplicated. Neighbours
        /// within a channel follow peak order after sorting by chromatogram number, and the last
        /// name of one channel pairs with the first of the next; a pair on different detectors gets
        /// NaN.
        /// </summary>
        public static List<PeakObject_1> CreateWrappersAndFindResolution(List<PeakWrapper> allIndividualPeaks, List<Channel> channelsCol)
        {
            allIndividualPeaks = allIndividualPeaks.OrderBy(n => n.ChromNumber).ToList(); //ORDER FOR COMBINED CHROMATOGRAMM
            List<string> peaksRes = new List<string>();
            List<string> channels = new List<string>();
            foreach (PeakWrapper peakEx in allIndividualPeaks)
            {
                channels.Add(peakEx.Detector);
            }
            channels = channels.Distinct().ToList();
            //for channel from channels(unic)Item2 add all peaks
            List<ChannelsPeaks_1> ChannelsPeaks = new List<ChannelsPeaks_1>();
            foreach (string channel in channels)
            {
                ChannelsPeaks.Add(new ChannelsPeaks_1
                                 {
                                     Channel = channel,
                                     Peaks = new List<string>(),
                                     SamplesData = new Samples()
                                 });
            }
            foreach (ChannelsPeaks_1 channelsPeak in ChannelsPeaks)
            {
                foreach (PeakWrapper peakEx in allIndividualPeaks)
                {
                    if (channelsPeak.Channel == peakEx.Detector)
                    {
                        channelsPeak.Peaks.Add(peakEx.Name);
                    }
                }
                // Duplicates arise when a component appears in several chromatograms on the same
                // detector.
                channelsPeak.Peaks = channelsPeak.Peaks.Distinct().ToList();

            }

            //сортируем пики в канале по карте

            ChannelsPeaks = ChannelsPeaks.OrderByDescending(p => p.Peaks.Count).ToList();

            //add channel objects to ChannelsPeaks
            foreach (ChannelsPeaks_1 channelsPeak in ChannelsPeaks)
            {
                foreach (Channel channel in channelsCol)
                {
                    if (channelsPeak.Channel == channel.Name)
                    {
                        // If channelsCol has several channels with this name, the last one's
                        // Samples is kept.
                        channelsPeak.SamplesData = channel.Samples;
                    }
                }
            }
            //from every channel add peak name
            foreach (var channelsPeak in ChannelsPeaks)
            {
                // Channels were ordered by descending name count, so the names of the busiest
                // channel come first in peaksRes.
                foreach (string peak in channelsPeak.Peaks)
                {
                    peaksRes.Add(peak);
                }
            }
            //remove all duplicates
            peaksRes = peaksRes.Distinct().ToList();

            //create PeakObject_1 and first peak know as PeakObject_1.Name1
            //second peak know as PeakObject_1.Name2
            List<PeakObject_1> peaksObjects1 = new List<PeakObject_1>();
            // Names [A, B, C] give the pairs (A, B), (B, C) and (C, "").
            for (int i = 0; i < peaksRes.Count(); i++)
            {
                if (i < peaksRes.Count() - 1)
                {
                    peaksObjects1.Add(new PeakObject_1
                                          {
                                              Name1 = peaksRes[i],
                                              Name2 = peaksRes[i + 1],
                                              PeaksWrappers = new List<List<PeakWrapper>>(),
                                              SamplesData = new Samples()
                                          });
                }
                else
                {
                    peaksObjects1.Add(new PeakObject_1
                                          {
                                              Name1 = peaksRes[i],
                                              Name2 = "",
                                              PeaksWrappers = new List<List<PeakWrapper>>(),
                                              SamplesData = new Samples()
                                          });
                }
            }

            foreach (PeakObject_1 peakObject in peaksObjects1)
            {
                foreach (PeakWrapper peakEx in allIndividualPeaks)
                {
                    if (peakObject.Name1 == peakEx.Name)
                    {
                        // One inner list per peak of Name1, each starting with that peak; the
                        // partner is added next.
                        peakObject.PeaksWrappers.Add(new List<PeakWrapper> { peakEx });
                    }
                }
            }

            //from all chrs as chromatogramm item3 find peaks with names from peaks item1 add to peak objects item 5
            foreach (PeakObject_1 peakObject in peaksObjects1)
            {
                foreach (PeakWrapper peakEx in allIndividualPeaks)
                {
                    if (peakObject.Name2 == peakEx.Name)
                    {
                        foreach (List<PeakWrapper> peakWrapper in peakObject.PeaksWrappers)
                        {
                            // The partner must come from the same chromatogram; more than one
                            // Name2 peak there makes the list longer, but only its first two
                            // entries are used.
                            if (peakWrapper[0].ChromId != peakEx.ChromId)
                            {
                                continue;
                            }
                            peakWrapper.Add(peakEx);
                        }
                    }
                }
            }

            ////add SamplesData to PeakObject
            foreach (PeakObject_1 peakObject in peaksObjects1)
            {
                foreach (var channel in ChannelsPeaks)
                {
                    foreach (string peak in channel.Peaks)
                    {
                        if (peakObject.Name1 == peak)
                        {
                            // SamplesData is the fallback for peaks without a stored Samples
                            // extra; the last channel listing Name1 wins.
                            peakObject.SamplesData = channel.SamplesData;
                        }
                    }
                }
            }


            foreach (PeakObject_1 peakObject in peaksObjects1)
            {
                double res = 0.0;

                //find rs
                foreach (List<PeakWrapper> peaksWrappers in peakObject.PeaksWrappers)
                {
                    // Lists without a partner add nothing to res but still count in the divisor: a
                    // resolution of 2.0 and one unpaired list give (2.0 + 0)/2 = 1.0.
                    if (peaksWrappers.Count > 1)
                    {
                        PeakWrapper a = peaksWrappers[0];
                        PeakWrapper b = peaksWrappers[1];

                        // Null detectors become empty strings, so two missing detectors compare as
                        // equal.
                        if (a.Detector == null)
                        {
                            a.Detector = "";
                        }
                        if (b.Detector == null)
                        {
                            b.Detector = "";
                        }

                        if (a.Detector == b.Detector)
                        {
                            double resolution = FindResolution(a, b, peakObject.SamplesData);
                            res += resolution;
                        }
                        else
                        {
                            // A detector mismatch sets res to NaN, and NaN plus any later value
                            // stays NaN.
                            res = Double.NaN;
                        }
                    }
                }

                peakObject.Resolution = res / peakObject.PeaksWrappers.Count;

                // Fewer than two chromatograms, or the last name with no partner, gives NaN.
                if ((peakObject.PeaksWrappers.Count < 2) | (peakObject.Name2 == ""))
                {
                    peakObject.Resolution = Double.NaN;
                }
            }
            return peaksObjects1;
        }

        #region Resolution

        /// <summary>
        /// Resolution Rs = k1·(tB − tA)/(wB + wA), where tA and tB are the apex times and each w is
        /// the width measured at k3 of the peak's height above its baseline line. The defaults are
        /// k1 = 1.177 and k3 = 0.5. When A's end time equals B's begin time, the constants may
        /// change depending on the valley signal.
        /// </summary>
        static double FindResolution(PeakWrapper peakExA /*old*/, PeakWrapper peakExB, Samples _samples)
        {
            PeakPoints PeakPointsB = peakExB.Points; // это текущий пик, он ниже по времени
            PeakPoints PeakPointsA = peakExA.Points;//это пик выше по времени
            Line lineB;
            int beginIndexB, endIndexB;
            lineB = GetLine(peakExB, out beginIndexB, out endIndexB, _samples);//Прямая для пика B и индексы начала и конца

            Line lineA;
            int beginIndexA, endIndexA;
            lineA = GetLine(peakExA, out beginIndexA, out endIndexA, _samples);

            double k1 = 1.177;
            double k3 = 0.5;
            
            // The peaks count as touching when A ends where B begins, within 1e-9.
            if (Math.Abs(PeakPointsA.End.Time - PeakPointsB.Begin.Time) < 1e-9)
            {

                Samples samples = peakExA.Extras.GetExtraValue<Samples>(Gost34723_2021_1ext.Id + Gost34723_2021_1ext.Samples, _samples);

                // Signal above each peak's baseline at the point where they touch.
                double TimeBeginA = Math.Abs(samples.Data[endIndexA] - lineA.X2Y(endIndexA));
                double TimeBeginB = Math.Abs(samples.Data[beginIndexB] - lineB.X2Y(beginIndexB));

                // The smaller of the two valley signals decides the width level.
                double TimeMean = TimeBeginA < TimeBeginB ? TimeBeginA : TimeBeginB;

                // If the valley signal exceeds the smaller half-height, widths move to 0.607 of
                // the heights with k1 = 1, and if it exceeds that level too, to 0.882 with k1 =
                // 0.5. Example: hA 100, hB 80, valley 45: min(50, 40) = 40 < 45, then min(60.7,
                // 48.56) = 48.56 ≥ 45, so k1 = 1 and k3 = 0.607.
                if (TimeMean > 0.0)
                {
                    //берем высоты пиков А и B
                    double hA = peakExA.Height;
                    double t1A = 0.5 * hA;
                    double hB = peakExB.Height;
                    double t1B = 0.5 * hB;
                    ////находим мин между ними
                    double minF = Math.Min(t1A, t1B);
                    ////если та точка,в которой мы это вычисляем меньше чем минимум тогда.
                    if (minF < TimeMean)
                    {
                        //do overriding variables t1..
                        t1A = 0.607 * hA;
                        t1B = 0.607 * hB;
                        minF = Math.Min(t1A, t1B);
                        if (minF < TimeMean)
                        {
                            k1 = 0.5; k3 = 0.882;
                        }
                        else
                        {
                            k1 = 1; k3 = 0.607;
                        }

                    }
                }
            }

            double partHWB = GetPartHeightWidth(peakExB, lineB, beginIndexB, endIndexB, k3, _samples);
            double partHWA = GetPartHeightWidth(peakExA, lineA, beginIndexA, endIndexA, k3, _samples);

            // Example: apexes at 5.00 and 5.40 min and widths 0.10 and 0.12 with k1 = 1.177 give
            // 1.177·0.40/0.22 ≈ 2.14.
            return k1 * (PeakPointsB.Top.Time - PeakPointsA.Top.Time) / (partHWB + partHWA);
        }

        /// <summary>
        /// Width of a peak at part·height. Scanning from beginIndex, left is the first sample whose
        /// distance from the baseline line reaches that level, and right is the sample before the
        /// first one that drops below it again; the width is the time difference of the two
        /// indexes. If the level is never reached the width spans the whole peak, and if the signal
        /// never drops back, right stays endIndex.
        /// </summary>
        static double GetPartHeightWidth(PeakWrapper peakEx, Line line, int beginIndex, int endIndex, double part, Samples _samples)
        {
            double res;
            PeakWrapper dt = peakEx;
            // Uses the peak's stored Samples extra, or else the channel Samples passed in.
            Samples dTs = dt.Extras.GetExtraValue<Samples>(Gost34723_2021_1ext.Id + Gost34723_2021_1ext.Samples, _samples);
            double sp = dt.Height * part;
            int left = beginIndex;
            int right = endIndex;
            int k;
            for (k = beginIndex; k < endIndex; k++)
            {
                double delta = Math.Abs(dTs.Data[k] - line.X2Y(k));
                if (left == beginIndex)
                {
                    if (delta >= sp)
                        left = k;
                }
                else
                    if (delta < sp)
                    {
                        right = k - 1;
                        break;
                    }
            }
            res = dTs.IndexToTime(right, false) - dTs.IndexToTime(left, false);
            return res;
        }

        /// <summary>
        /// Baseline as a straight line between the peak's begin and end responses at their sample
        /// indexes. beginIndex is only clamped from below at 0, and endIndex only from above at the
        /// last sample.
        /// </summary>
        static Line GetLine(PeakWrapper peakEx, out int beginIndex, out int endIndex, Samples _samples)
        {
            Samples samplesC = peakEx.Extras.GetExtraValue<Samples>(Gost34723_2021_1ext.Id + Gost34723_2021_1ext.Samples, _samples);
            beginIndex = samplesC.TimeToIndex(peakEx.Points.Begin.Time, false);
            endIndex = samplesC.TimeToIndex(peakEx.Points.End.Time, false);
            if (beginIndex < 0) beginIndex = 0;
            if (endIndex >= samplesC.Data.Count) endIndex = samplesC.Data.Count - 1;
            return new Line(beginIndex, peakEx.Points.Begin.Response, endIndex, peakEx.Points.End.Response);
        }
        #endregion
        #endregion

        #region Test_something

        /// <summary>
        /// Builds one report group per name in usedPeaksFullString and one row per used peak of
        /// that name, with concentration, area, absolute and relative uncertainty, normative limit,
        /// volume and acceptability text. Rows in a group are then sorted by the concentration
        /// text.
        /// </summary>
        public static List<ReportPeaksWrapper_1> GetReportWrappers1(ReferencePackage reference, List<PeakWrapper> usedPeaksFull,
                                                                    List<string> usedPeaksFullString, string round, bool notRound)
        {
            // notRound switches every format to "R" (round-trip) and, further down, uses the
            // unrounded uncertainty values.
            if (notRound) round = "R";
            List<ReportPeaksWrapper_1> reportWrapper = new List<ReportPeaksWrapper_1>();
            foreach (string s in usedPeaksFullString)
            {
                var sd = new List<ReportPeaksWrapperInside_1>();
                reportWrapper.Add(new ReportPeaksWrapper_1
                                      {
                                          Name = s,
                                          Values = sd
                                      });
            }

            foreach (ReportPeaksWrapper_1 reportPeaksWrapper in reportWrapper)
            {
                foreach (PeakWrapper uPf in usedPeaksFull)
                {
                    if (reportPeaksWrapper.Name == uPf.Name)
                    {
                        PolynomialCalibrationFunction polinomF = uPf.Function as PolynomialCalibrationFunction;
                        if (polinomF != null)
                        {
                            // NeedShow needs a polynomial whose coefficients are neither all zero
                            // nor all NaN; Double.Equals treats NaN as equal to NaN, so the second
                            // test does detect all-NaN lists.
                            if (!polinomF.K.All(v => v.Equals(0.0)))
                            {
                                if (!polinomF.K.All(v => v.Equals(double.NaN)))
                                {
                                    reportPeaksWrapper.NeedShow = true;
                                }
                            }
                        }
                        reportPeaksWrapper.InHandBook = uPf.Extras.GetExtraValue<bool>(Gost34723InHandbook, true);
                        double conc = uPf.ConcStandard.Value;
                        double unconcFull = uPf.Extras.GetExtraValue<double>(Gost34723_2021_1ext.Id + UncertaintyRelFull, double.NaN);
                        // Both values pass through DeltaValueRounded with 2 digits before
                        // comparing. The row is unacceptable only when the relative value exceeds
                        // the norm, and any NaN makes the comparison false, which leaves it
                        // acceptable. From CalculationUncertainties, conc 10 with delta 0.4 gives
                        // 4.00 against a norm of 4.0, which is acceptable.
                        double dotn = new DeltaValueRounded(unconcFull, unconcFull, 2).Delta;

                        double unorm = uPf.Extras.GetExtraValue<double>(Gost34723_2021_1ext.Id + UncertaintyNorm, double.NaN);
                        double unormN = new DeltaValueRounded(unorm, unorm, 2).Delta;

                        string acceptability = dotn > unormN
                                                   ? Resources.CommonUnacceptable
                                                   : Resources.CommonAcceptable;


                        bool notintor = false;
                        bool islitoln = false;
                        var detector = uPf.Detector ?? "";
                        // Detectors containing neither the PFD nor the PPFD resource text are
                        // marked linear, and for them a concentration outside [40, 60], e.g. 35 or
                        // 65, sets notInRangeForLinears.
                        if (!(detector.ToLower().Contains(Resources.Gost34723DetectorPFD.ToLower()) | detector.ToLower().Contains(Resources.Gost34723DetectorPPFD.ToLower())))
                        {
                            islitoln = true;
                            if (conc < 40 | conc > 60)
                            {
                                notintor = true;
                            }
                        }
                        bool isInt = false;
                        //реком пределы встречания
                        var pr = ReqMetrChMassConcNominalConst.FirstOrDefault(
                                    r =>
                                    ((IsRefSynonim2(reference, uPf.Name.ToLower(), r.Key.ToLower())) ||
                                    (IsRefSynonim2(reference, uPf.Group.ToLower(), r.Key.ToLower()))));
                        // The result counts as normalized only if conc lies in (low, high] of some
                        // table row; the lower bound is exclusive here, so conc exactly 1 is
                        // reported as non-normalized although CalculationUncertainties assigns it
                        // a norm.
                        if (pr.Value != null)
                        {
                            foreach (List<double> l in pr.Value)
                            {
                                if (conc > l[0] & conc <= l[1])
                                {
                                    isInt = true;
                                }
                            }
                        }
                        if (!isInt) 
                            acceptability = Resources.Gost34723NonNormalized;

                        //formatting
                        string round1 = round;
                        // For the volume, the format's first letter is replaced by G, e.g. "F3" →
                        // "G3"; with "R" the unrounded uncertainties replace the rounded ones.
                        if (round != "R")
                        {
                            char[] charArray = round1.ToCharArray();
                            charArray[0] = 'G';
                            round1 = new string(charArray);
                        }
                        else
                        {
                            dotn = unconcFull;
                            unormN = unorm;
                        }
                        // Reads the bare Gost34723Vol key with First, which throws
                        // InvalidOperationException if GetAdditionalExtrasExpressions never stored
                        // it for this peak.
                        string vol = uPf.Extras.First(e => e.Key == Gost34723Vol).Value != null ? ((double)uPf.Extras.First(e => e.Key == Gost34723Vol).Value).ToString(round1) : " ";

                        //formatting
                        string area = !double.IsNaN(uPf.Area) | uPf.Area.IsNotNull() | !uPf.Area.IsZero()
                                          ? uPf.Area.ToString(round)
                                          : " ";

                        //formatting
                        double uabs = uPf.Extras.First(e => e.Key == Id + UncertaintyAbs).Value != null ? MyConvert(uPf.Extras.First(e => e.Key == Id + UncertaintyAbs).Value) : double.NaN;
                        // Uabs is NaN when the stored value is null or cannot be converted, and
                        // every NaN field is shown as a single space.
                        var add = new ReportPeaksWrapperInside_1
                                      {
                                          Name = reportPeaksWrapper.Name,
                                          isLinear = islitoln,
                                          notInRangeForLinears = notintor,
                                          Conc = double.IsNaN(conc) ? " " : conc.ToString(CultureInfo.InvariantCulture),
                                          Area = area,
                                          Uabs = double.IsNaN(uabs) ? " " : uabs.ToString(CultureInfo.InvariantCulture),
                                          Uotn =
                                              double.IsNaN(dotn) ? " " : dotn.ToString(CultureInfo.InvariantCulture),
                                          Unorm =
                                              double.IsNaN(unormN)
                                                  ? " "
                                                  : unormN.ToString(CultureInfo.InvariantCulture),
                                          Vol = vol,
                                          Acceptability = acceptability
                                      };
                        reportPeaksWrapper.Values.Add(add);
                    }
                }
            }

            // Ordering is by the concentration string, not by its number, so "10" sorts before
            // "9".
            foreach (ReportPeaksWrapper_1 reportPeaksWrapper in reportWrapper)
            {
                reportPeaksWrapper.Values =
                    reportPeaksWrapper.Values.OrderBy(c => c.Conc).ToList();
            }

            return reportWrapper;
        }

        /// <summary>
        /// Relative uncertainty a − b·C from the tables attached to values, with C taken from conc
        /// or, when conc is NaN, from values.Conc. Having both tables marks values as in the
        /// handbook. The result is NaN when no range contains C. A negative result for the
        /// hydrogen-sulfide synonym returns 15 at once (C = 20 in the {15, 15} row gives −285, so
        /// 15); negative results for other names are kept.
        /// </summary>
        private static double FindUo(PeakWrapper2Values_1 values, ReferencePackage reference, double conc)
        {
            double result = double.NaN;
            if ((values.MetrologicalChMassConcTemp != null & values.MetrologicalChUoTemp != null))
            {
                List<List<double>> metrMassConc = values.MetrologicalChMassConcTemp.FirstOrDefault();
                List<List<double>> metrUo = values.MetrologicalChUoTemp.FirstOrDefault();
                if (metrUo != null && (metrMassConc != null && metrMassConc.Count > 0 & metrUo.Count > 0)) //check
                {
                    values.InHandBook = true;
                    for (int cx = 0; cx < metrMassConc.Count; cx++)
                    {
                        double conc1 = Double.IsNaN(conc) ? values.Conc : conc;
                        if (conc1 >= metrMassConc[cx][0] & conc1 <= metrMassConc[cx][1])
                        {
                           
                            result = metrUo[cx][0] - metrUo[cx][1] * conc1;
                            if (result < 0.0)
                            {
                                if (IsRefSynonim2(reference, values.Name, Resources.Gost34723HydrogenSulfide))
                                {
                                    result = 15;
                                    return result;
                                }
                            }

                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// For each component, builds one value record per used peak, then gathers into each record
        /// every record of the same name with equal concentration as repeats. From these it derives
        /// the spread ValuePairRkj = 100·(max − min)/mean and the limit ValuePairRkjNorm = um·Uo,
        /// appends a clamped [Cmin, Cmax] per name to gradPeaks, and lists concentrations with
        /// fewer than three repeats. Records are finally sorted by Conc.
        /// </summary>
        public static List<PeakWrapper2_1> CalcRelativeDiscrepancy(List<PeakWrapper> usedPeaksFull, string currentCalcString,
                                                                 CombineData data, ReferencePackage reference,
                                                                 ref List<PeakGradRelation_1> gradPeaks)
        {
            List<PeakWrapper2_1> peakWrapper2Values = new List<PeakWrapper2_1>();
            List<double> concsUnique = new List<double>();
            List<string> peaksNames = new List<string>();
            double conc;
            foreach (PeakWrapper prs in usedPeaksFull)
            {
                conc = ((!double.IsNaN(prs.ConcStandard.Value) | prs.ConcStandard.Value.IsNotNull()) & !(prs.ConcStandard.Value.IsZero()))
                                      ? prs.ConcStandard.Value
                                      : prs.Conc.Value;

                peaksNames.Add(prs.Name);
                concsUnique.Add(conc);
            }
            peaksNames = peaksNames.Distinct().ToList();
            foreach (string peaksName in peaksNames)
            {
                peakWrapper2Values.Add(new PeakWrapper2_1
                                            {
                                                Name = peaksName,
                                                Values = new List<PeakWrapper2Values_1>(),
                                                ConcLessList = new List<string>()
                                            });
            }

            foreach (PeakWrapper2_1 PW2 in peakWrapper2Values)
            {
                foreach (PeakWrapper uPf in usedPeaksFull)
                {
                    if (PW2.Name == uPf.Name)
                    {
                        PolynomialCalibrationFunction polinomF = uPf.Function as PolynomialCalibrationFunction;
                        if (polinomF != null)
                        {
                            if (!polinomF.K.All(v => v.Equals(0.0)))
                            {
                                if (!polinomF.K.All(v => v.Equals(double.NaN)))
                                {
                                    PW2.NeedShow = true;
                                }
                            }
                        }
                        // Each record starts zeroed; InHandBook is read from the peak's Id +
                        // InHandBook extra with false as the fallback.
                        PW2.Values.Add(new PeakWrapper2Values_1
                                           {
                                               Name = uPf.Name,
                                               IsLinearDetector = false,
                                               Conc = 0,
                                               Chrom = uPf.ChromId,
                                               ChromDate = uPf.ChromDate,
                                               ChromNum = uPf.ChromNumber.ToString(),
                                               K = new List<double>(),
                                               Height = 0,
                                               Resp = 0,
                                               Vol = 0,
                                               ValuePairRkjNorm = 0,
                                               InHandBook = uPf.Extras.GetExtraValue<bool>(Id + InHandBook, false),
                                               MetrologicalChMassConcTemp = new List<List<List<double>>>(),
                                               MetrologicalChUoTemp = new List<List<List<double>>>()
                                           });
                    }
                }
            }

            double concN;
            foreach (PeakWrapper2_1 peakWrapper2 in peakWrapper2Values)
            {
                foreach (PeakWrapper uPf in usedPeaksFull)
                {
                    if (peakWrapper2.Name == uPf.Name)
                    {
                        concN = ((!double.IsNaN(uPf.ConcStandard.Value) | uPf.ConcStandard.Value.IsNotNull()) &
                                 !(uPf.ConcStandard.Value.IsZero()))
                                    ? uPf.ConcStandard.Value
                                    : uPf.ConcStandard.Value;
                        foreach (PeakWrapper2Values_1 values in peakWrapper2.Values)
                        {
                            // Records are matched by chromatogram id; if a chromatogram holds
                            // several peaks of this name, every matching record ends up with the
                            // last peak's data.
                            if (values.Chrom == uPf.ChromId)
                            {
                                var pr =
                                MetrologicalChMassConcConst.FirstOrDefault(
                                    r =>
                                    (IsRefSynonim2(reference, values.Name, r.Key) ||
                                     IsRefSynonim2(reference, uPf.Group, r.Key)));
                                if (pr.Key != null & pr.Value != null)
                                {
                                    values.MetrologicalChMassConcTemp.Add(pr.Value);
                                }
                                var pr2 =
                                MetrologicalChUoConst.FirstOrDefault(
                                    r =>
                                    (IsRefSynonim2(reference, values.Name, r.Key) ||
                                     IsRefSynonim2(reference, uPf.Group, r.Key)));
                                if (pr.Key != null & pr.Value != null)
                                {
                                    values.MetrologicalChUoTemp.Add(pr2.Value);
                                }
                                string detector = uPf.Detector ?? "";
                                // Detectors without the PFD or PPFD resource text mark the record
                                // as linear.
                                if (!(detector.ToLower().Contains(Resources.Gost34723DetectorPFD.ToLower()) | detector.ToLower().Contains(Resources.Gost34723DetectorPPFD.ToLower())))
                                {
                                    values.IsLinearDetector = true;
                                }

                                values.Conc = concN;
                                // GetCalibrationCoeffs returns an empty list for other calibration
                                // function types or for null.
                                values.K = GetCalibrationCoeffs(uPf.Function);
                                values.Height = uPf.Height;
                                values.Resp = uPf.Area;

                                values.Vol = MyConvert(uPf.Extras.First(e => e.Key == Gost34723Vol).Value);
                                values.RespCol = new List<double>();
                                values.ConcCol = new List<double>();
                                values.VolCol = new List<double>();
                                values.ConcCount = 0;
                            }
                        }
                    }
                }
            }

            //merging the list

            foreach (PeakWrapper2_1 cusPR in peakWrapper2Values)
            {
                foreach (PeakWrapper2Values_1 values in cusPR.Values)
                {
                    foreach (PeakWrapper2_1 k in peakWrapper2Values)
                    {
                        foreach (PeakWrapper2Values_1 kz in k.Values)
                        {
                            // Each record collects all records, itself included, with the same
                            // name and a concentration equal per IsEqual; three chromatograms at
                            // 5.0 give each of them ConcCount 3 and three entries in each
                            // collection. The loops are quadratic in the number of records.
                            if ((kz.Name == values.Name) & (kz.Conc.IsEqual(values.Conc)))
                            {

                                values.ConcCol.Add(kz.Conc);
                                values.VolCol.Add(kz.Vol);
                                values.RespCol.Add(kz.Resp);
                                values.ConcCount++;
                            }
                        }
                    }
                }
            }

            double concMax;
            double concMin;
            foreach (PeakWrapper2_1 peakWrapper2 in peakWrapper2Values)
            {
                List<double> concs = new List<double>();
                foreach (PeakWrapper2Values_1 values in peakWrapper2.Values)
                {
                    concs.Add(values.Conc);
                }
                concs = concs.Distinct().ToList();
                // The limits are clamped to [1, 50]: concentrations 0.5, 5 and 60 give concMin 1
                // and concMax 50.
                concMax = concs.Max();
                if (concMax > 50)
                {
                    concMax = 50;
                }
                concMin = concs.Min();
                if (concMin < 1)
                {
                    concMin = 1;
                }
                gradPeaks.Add(new PeakGradRelation_1
                                  {
                                      Name = peakWrapper2.Name,
                                      Cmin = concMin,
                                      Cmax = concMax
                                  });
                foreach (PeakWrapper2Values_1 valuese in peakWrapper2.Values)
                {
                    double um = 0.8;
                 
                    double valueUr = FindUo(valuese, reference, double.NaN);
             
                    peakWrapper2.InHandBook = valuese.InHandBook;
                    double max = double.NaN;
                    double min = double.NaN;
                    double mid = double.NaN;
                    // Linear detectors: spread of the response factors C·V/A over repeats,
                    // skipping zero or NaN concentrations and areas. Factors 0.020, 0.021 and
                    // 0.019 give a mean of 0.020 and ValuePairRkj = 100·0.002/0.020 = 10. If none
                    // qualify, max, min and mid stay NaN.
                    if (valuese.IsLinearDetector)
                    {
                        List<double> list = new List<double>();
                        for (int i = 0; i < valuese.ConcCount; i++)
                        {
                            if (!(valuese.ConcCol[i].IsZeroOrNan()) & !(valuese.RespCol[i].IsZeroOrNan()))
                            {
                                double ld = valuese.ConcCol[i]*valuese.VolCol[i]/valuese.RespCol[i];
                                list.Add(ld);
                            }
                        }
                        if (list.Count > 0)
                        {
                            max = list.Max();

                            min = list.Min();

                            mid = list.Sum() / list.Count;
                        }
                        
                        valuese.ValuePairRkjNorm = um*valueUr;
                    }
                    else
                    {
                        // Other detectors: um falls linearly from 0.80 at concMin to 0.65 at
                        // concMax; with concMin 1 and concMax 50, C = 25.5 gives 0.80 − 0.5·0.15 =
                        // 0.725. At the exact ends um is 0.65 or 0.80, and outside [1, 50] it is
                        // NaN. The spread here uses raw areas.
                        if (valuese.Conc > concMin & valuese.Conc < concMax)
                        {
                            double cashv1 = FindUo(valuese, reference, concMin);
                            double cashv2 = FindUo(valuese, reference, concMax);
                            um = 0.80 - ((valuese.Conc - concMin)/(concMax - concMin))*(0.80 - 0.65);
                        }
                        else
                        {
                            if (valuese.Conc == concMax)
                            {
                                um = 0.65;
                            }
                            if (valuese.Conc == concMin)
                            {
                                um = 0.8;
                            }
                            if (valuese.Conc > 50 | valuese.Conc < 1)
                            {
                                um = double.NaN;
                            }
                        }
                        max = valuese.RespCol.Max();
                        min = valuese.RespCol.Min();
                        mid = valuese.RespCol.Sum()/valuese.RespCol.Count;
                    }

                    // The norm is um times the uncertainty FindUo returns for the record's own
                    // concentration.
                    valuese.ValuePairRkjNorm = um*valueUr;
                    valuese.ValuePairRkj = 100*(max - min)/mid;
                    var prm =
                        MetrologicalChMassConcConst.FirstOrDefault(
                            r =>
                            IsRefSynonim2(reference, valuese.Name.ToLower(), r.Key.ToLower()));
                    if (prm.Key != null & prm.Value != null)
                    {
                        // For components present in the range table, each nonzero concentration
                        // with fewer than three repeats is listed as invariant-culture text.
                        if (valuese.ConcCount < 3)
                        {
                            if (valuese.Conc != 0)
                            {
                                peakWrapper2.ConcLessList.Add(valuese.Conc.ToString(CultureInfo.InvariantCulture));
                            }
                        }
                    }
                }
            }
            foreach (PeakWrapper2_1 peakWrapper2 in peakWrapper2Values)
            {
                if (peakWrapper2.ConcLessList.Count > 0)
                {
                    peakWrapper2.ConcLessList = peakWrapper2.ConcLessList.Distinct().ToList();
                }
                if (currentCalcString == CurrentCalcSulfur)
                {
                    continue;
                }
            }

            foreach (PeakWrapper2_1 peakWrapper2 in peakWrapper2Values)
            {

                // Numeric sort, unlike the string sort in GetReportWrappers1.
                peakWrapper2.Values = peakWrapper2.Values.OrderBy(c => c.Conc).ToList();
            }

            return peakWrapper2Values;
        }

        #endregion

        #region NewCalc_NEW_NEW_NEW_NEW

        /// <summary>
        /// Per used peak: marks it not in the handbook and derives the relative uncertainty 100·Δ/C
        /// from the standard concentration and its delta. When the component is in the normative
        /// table, it is marked in the handbook and gets the limit of the row containing C. A zero
        /// concentration becomes NaN, so the relative value is NaN. Running
        /// GetAdditionalExtrasExpressions afterwards resets UncertaintyNorm and UncertaintyRel to
        /// NaN.
        /// </summary>
        public static void CalculationUncertainties(List<PeakWrapper> usedPeaksFull, string round, CombineData data,
                                                  ReferencePackage reference)
        {
            foreach (PeakWrapper peaks in usedPeaksFull)
            {
                peaks.Extras.AddOrSet(new Extra
                                          {
                                              Key = Id + InHandBook,
                                              Group = "IH",
                                              Value = false
                                          });
                double conc = ((!double.IsNaN(peaks.ConcStandard.Value) | peaks.ConcStandard.Value.IsNotNull()) &
                               !(peaks.ConcStandard.Value.IsZero()))
                                 ? peaks.ConcStandard.Value
                                 : double.NaN;
                if (conc.IsZero()) conc = double.NaN;
                double delta = !double.IsNaN(peaks.ConcStandard.Delta) | peaks.ConcStandard.Delta.IsNotNull() |
                               !peaks.ConcStandard.Delta.IsZero()
                                   ? peaks.ConcStandard.Delta
                                   : 0.0;
                // Example: C = 10 and Δ = 0.4 give 4, stored both as the text "4.00" and as the
                // full double under UncertaintyRelFull; Δ itself is stored as "0.400".
                double uo = ((delta/conc)*100); 
                peaks.Extras.AddOrSet(new Extra
                                          {
                                              Key = Id + UncertaintyRel,
                                              Group = "UO",
                                              Value = uo.ToString("F2")
                                          });
                peaks.Extras.AddOrSet(new Extra
                                          {
                                              Key = Id + UncertaintyRelFull,
                                              Group = "UO",
                                              Value = uo
                                          });
                peaks.Extras.AddOrSet(new Extra
                                          {
                                              Key = Id + UncertaintyAbs,
                                              Group = "UA",
                                              Value = (delta).ToString("F3")
                                          });
                double indicate = double.NaN;
                var pr =
                ReqMetrChMassConcNominalConst.FirstOrDefault(
                    r =>
                    (IsRefSynonim2(reference, peaks.Name.ToLower(), r.Key.ToLower()) ||
                     IsRefSynonim2(reference, peaks.Group.ToLower(), r.Key.ToLower())));
                List<List<double>> prrrr = new List<List<double>>();
                
                // A row containing C (inclusive bounds) sets the limit; with none it stays NaN,
                // but InHandBook is still set true once the component is found in the table.
                if (pr.Key != null & pr.Value != null)
                {
                    prrrr = pr.Value;
                    if (prrrr.Count > 0)
                    {
                    peaks.Extras.AddOrSet(new Extra
                    {
                        Key = Id + InHandBook,
                        Group = "IH",
                        Value = true
                    });
                    foreach (List<double> pre in prrrr)
                    {
                        if (conc >= pre[0] & conc <= pre[1])
                        {
                           indicate = pre[2];
                        }
                    }
                    
                    peaks.Extras.AddOrSet(new Extra
                                              {
                                                  Key = Id + UncertaintyNorm,
                                                  Group = "UN",
                                                  Value = indicate
                                              });
                    }
                }
            }
        }

        /// <summary>
        /// Stores each peak's sample volume as round-trip text, extends the ref name list, then
        /// computes each component's calibration coefficients and equation text and refreshes the
        /// volume extras. Linear mode appends one factor, the mean of C·V/A; the other mode appends
        /// the pair [K0, K1] from a straight-line fit of Lg(mean area) against Lg(C·V).
        /// </summary>
        public static void CalcRegressionCoefficients(GostP53367Settings_1 settingsGost,
                                                      List<GradKoeffsWrapper_1> gradKoeffsWrapper,
                                                      List<Chromatogram> allChroms, List<PeakWrapper> usedPeaksFull,
                                                      List<PeakWrapper> usedPeaks, ref List<string> usedPeaksFullString,
                                                      bool needLinearCalc)
        {
            foreach (PeakWrapper uPn in usedPeaksFull)
            {
                foreach (Chromatogram chromatogram in allChroms )
                {
                    if (chromatogram.Number == uPn.ChromNumber & chromatogram.AnalyseDate == uPn.ChromDate)
                    {
                        uPn.Extras.AddOrSet(new Extra
                                                {
                                                    Key = Id + "Vol",
                                                    Group = "V",
                                                    Value = chromatogram.Sample.Volume.Value.ToString("R")
                                                });
                    }
                }
            }
            // The ref list receives a new deduplicated instance, replacing the caller's reference.
            usedPeaksFullString.AddRange(from uPn in usedPeaksFull select uPn.Name);
            usedPeaksFullString = usedPeaksFullString.Distinct().ToList();
     
            if (needLinearCalc)
            {
                foreach (GradKoeffsWrapper_1 gradKoeffs in gradKoeffsWrapper)
                {
                    double koeff = double.NaN;
                    List<double> importList = new List<double>();
                    for (int i = 0; i < gradKoeffs.Values.Count; i++)
                    {
                        // Points with zero or NaN concentration or area are skipped, such as the
                        // zero points GetGradKoeffsWrapper creates for chromatograms lacking the
                        // component. Example: C 10, V 1, A 500 gives 0.02.
                        if (!gradKoeffs.Values[i].Conc.IsZeroOrNan() & !gradKoeffs.Values[i].Resp.IsZeroOrNan())
                        {
                            double sd = gradKoeffs.Values[i].Conc*gradKoeffs.Values[i].Vol/gradKoeffs.Values[i].Resp;
                            importList.Add(sd);
                        }
                    }
                    try
                    {
                        List<double> importListResLin = importList;
                        // Max on an empty list throws InvalidOperationException, which is caught
                        // and leaves koeff NaN when no point qualifies.
                        double importListResLinMax = importList.Max();
                        double importListResLinMin = importList.Min();
                        koeff = importList.Sum()/importList.Count;
                    }
                    catch (Exception)
                    {
                    }


                    gradKoeffs.Koeffs.Add(koeff);
                }
            }
            else
            {
                foreach (GradKoeffsWrapper_1 gradKoeffs in gradKoeffsWrapper)
                {
                    List<double> xLg = new List<double>();
                    List<double> yLg = new List<double>();
                    string cName = "";
                    List<double> tmpXConc = new List<double>();
                    List<double> tmpXResp = new List<double>();
                    List<double> tmpXConcNoEqv = new List<double>();
                    List<double> tmpXRespNoEqv = new List<double>();

                    foreach (GradKoeffsValuesWrapper_1 grads in gradKoeffs.Values)
                    
                    {
                        // Only points with nonzero concentration, volume and area enter the fit.
                        if (grads.Conc != 0 & grads.Vol != 0 & grads.Resp != 0)
                        {
                            tmpXConc.Add(grads.Conc*grads.Vol);
                            tmpXResp.Add(grads.Resp);
                        }
                    }
                    // Points with exactly equal C·V are merged and their areas averaged: (5, 100),
                    // (5, 110) and (10, 200) give the pairs (Lg 5 ≈ 0.699, Lg 105 ≈ 2.021) and (1,
                    // Lg 200 ≈ 2.301).
                    List<double> tmpXConcNoEqu = tmpXConc.Distinct().ToList();
                    foreach (double concNoClone in tmpXConcNoEqu)
                    {
                        List<double> respNoEqul = new List<double>();
                        for (int i = 0; i < tmpXConc.Count; i++)
                        {
                            if (concNoClone == tmpXConc[i])
                            {
                                respNoEqul.Add(tmpXResp[i]);
                            }
                        }
                        
                        tmpXConcNoEqv.Add(concNoClone);
                        double conc = respNoEqul.Sum() / respNoEqul.Count;
                        tmpXRespNoEqv.Add(conc);
                        xLg.Add(Math.Log10(concNoClone));
                        yLg.Add(Math.Log10(conc));
                    }


                    PointD_1 linearD = PointD_1.CalcLinear(xLg, yLg);

                    xLg.Clear();
                    yLg.Clear();
                    tmpXConc.Clear();
                    tmpXResp.Clear();
                    tmpXConcNoEqv.Clear();
                    tmpXRespNoEqv.Clear();
                   

                    // Order matters: Koeffs[0] is B, used as the additive term, and Koeffs[1] is
                    // K, the multiplier of Lg(C·q), both in the equation text below and in
                    // Concentration.
                    gradKoeffs.Koeffs.Add(linearD.B);
                    gradKoeffs.Koeffs.Add(linearD.K);
                }
            }

            #region Equation

            foreach (GradKoeffsWrapper_1 gradKoeffs in gradKoeffsWrapper)
            {
                //12.03 выборочные форматы
                string round = settingsGost.Round;
                // Fixed-point and general formats become exponential, e.g. "F3" → "E3".
                round = round.Replace("F", "E");
                round = round.Replace("G", "E");



                // The linear text reads "C = k ∙ A/q", or "-" when the factor is NaN.
                if (needLinearCalc)
                {
                    //standart
                    string k1 = "";
                    if (gradKoeffs.Koeffs[0] >= 0)
                    {
                        k1 = gradKoeffs.Koeffs[0].ToString(round);
                    }
                    else
                        k1 = " - " + gradKoeffs.Koeffs[0].ToString(round);
                    string w1;
                    if (double.IsNaN(gradKoeffs.Koeffs[0]))
                    {
                        w1 = "-";
                    }
                    else
                        w1 = "C = " + k1 + " ∙ A/q";
                    gradKoeffs.Equation.Add(w1);
                    //end standart
                }
                else
                {
                    //standart
                    string k1 = gradKoeffs.Koeffs[0] >= 0
                                    ? "+" + gradKoeffs.Koeffs[0].ToString(round)
                                    : gradKoeffs.Koeffs[0].ToString(round);
                    string k2 = gradKoeffs.Koeffs[1] >= 0
                                    ? gradKoeffs.Koeffs[1].ToString(round)
                                    : " - " + gradKoeffs.Koeffs[1].ToString(round);
                    // k3 = 10^B rewrites the fit in power form, so B = 1 and K = 2 give "A =" 10
                    // "∙ (C∙q)^" 2 together with "Lg(A) =" 2 "∙Lg(C∙q)+" 1, each number in the E
                    // format.
                    string k3 = Math.Pow(10, gradKoeffs.Koeffs[0]).ToString(round);


                    //standart
                    string w1;
                    string w2;
                    if (double.IsNaN(gradKoeffs.Koeffs[0]) | double.IsNaN(gradKoeffs.Koeffs[1]))
                    {
                        w1 = "-";
                        w2 = "-";
                    }
                    else
                    {
                        w1 = "A =" + k3 + " ∙ (C∙q)^" + k2;
                        w2 = "Lg(A) =" + k2 + "∙Lg(C∙q)" + k1;
                    }

                    gradKoeffs.Equation.Add(w1);
                    gradKoeffs.Equation.Add(w2);
                    //end standart
                }
            }
            #endregion
            // Stores the volume extras used later and resets UncertaintyNorm and UncertaintyRel to
            // NaN.
            GetAdditionalExtrasExpressions(usedPeaksFull, allChroms);
        }

        static double MyConvert(object str)
        {
            double volume = double.NaN;
            try
            {
                volume = Convert.ToDouble(str);
            }
            catch (Exception ) { }
            return volume;
        }

        /// <summary>
        /// True when two names denote the same reference component. When a name matches the
        /// pattern, Cyrillic С, Н and О are replaced by Latin C, H and O, so a formula typed with a
        /// Cyrillic Н such as "Н2S" equals "H2S". Names equal ignoring case match directly;
        /// otherwise the first reference component listing name1 must also list name2. With no
        /// reference components the result is false, even for identical names.
        /// </summary>
        public static bool IsRefSynonim2(ReferencePackage reference, string name1, string name2)
        {
            if (reference.Components == null)
            {
                return false;
            }
            else
            {
                if (Regex.IsMatch(name1, "[СНО][НО0-9]+"))
                    name1 = name1.Replace("С", "C").Replace("Н", "H").Replace("О", "O");
                if (Regex.IsMatch(name2, "[СНО][НО0-9]+"))
                    name2 = name2.Replace("С", "C").Replace("Н", "H").Replace("О", "O");

                if (string.Equals(name1, name2, StringComparison.CurrentCultureIgnoreCase))
                    return true;

                var examComp = reference.Components.FirstOrDefault(c => c.Names.Any(n => string.Equals(n, name1, StringComparison.InvariantCultureIgnoreCase)));

                if (examComp == null)
                {
                    return false;
                }
                else
                    return examComp.Names.Any(n => string.Equals(n, name2, StringComparison.CurrentCultureIgnoreCase));
            }
        }

        /// <summary>
        /// For each peak, copies the sample volume of the chromatogram with the same number and
        /// analysis date into the bare Gost34723Vol key and into Id + Volume, then sets
        /// UncertaintyNorm and UncertaintyRel to NaN for every peak, matched or not. Values stored
        /// earlier by CalculationUncertainties under those two keys are replaced.
        /// </summary>
        public static void GetAdditionalExtrasExpressions(List<PeakWrapper> usedPeaks, List<Chromatogram> allChrss)
        {
            foreach (PeakWrapper uPf in usedPeaks)
            {
                foreach (Chromatogram allChrs in allChrss)
                {
                    if (allChrs.Number == uPf.ChromNumber & allChrs.AnalyseDate == uPf.ChromDate)
                    {
                        uPf.Extras.AddOrSet(new Extra
                                                {
                                                    Key = Gost34723Vol,
                                                    Group = "V",
                                                    Value = allChrs.Sample.Volume.Value
                                                });
                        uPf.Extras.AddOrSet(new Extra
                        {
                            Key = Id + Volume,
                            Group = "V",
                            Value = allChrs.Sample.Volume.Value
                        });
                    }
                }

                uPf.Extras.AddOrSet(new Extra
                                        {
                                            Key = Id + UncertaintyNorm,
                                            Group = "UN",
                                            Value = double.NaN
                                        });
                uPf.Extras.AddOrSet(new Extra
                                        {
                                            Key = Id + UncertaintyRel,
                                            Group = "UO",
                                            Value = double.NaN
                                        });
            }
        }

        /// <summary>
        /// Polynomial functions give all their K values, while average and tabular functions give a
        /// single K; any other type, or null, matches no case and yields an empty list.
        /// </summary>
        static List<double> GetCalibrationCoeffs(CalibrationFunction func)
        {
            List<double> koeffs = new List<double>();
            switch (func)
            {
                case PolynomialCalibrationFunction polynomialFunction:
                    koeffs.AddRange(polynomialFunction.K);
                    break;
                case AverageCalibrationFunction averageFunction:
                    koeffs.Add(averageFunction.K);
                    break;
                case TabularCalibrationFunction tabularFunction:
                    koeffs.Add(tabularFunction.K);
                    break;
            }
            return koeffs;
        }

        /// <summary>
        /// Builds one calibration wrapper per component name, with one point per distinct
        /// chromatogram id in usedPeaksFull, then flags components measured on different detectors
        /// and components on linear detectors only. A chromatogram without the component yields a
        /// point with an empty detector and zeros, which CalcRegressionCoefficients skips. If a
        /// chromatogram has several peaks of the name, the last one supplies the point.
        /// </summary>
        public static List<GradKoeffsWrapper_1> GetGradKoeffsWrapper(List<PeakWrapper> usedPeaksFull)
        {
            List<GradKoeffsWrapper_1> gradKoeffsWrapper = new List<GradKoeffsWrapper_1>();

            List<string> chromIdes = new List<string>();
            List<string> peaksNames = new List<string>();
            foreach (PeakWrapper prs in usedPeaksFull)
            {
                chromIdes.Add(prs.ChromId);
                peaksNames.Add(prs.Name);
            }
            peaksNames = peaksNames.Distinct().ToList();
            chromIdes = chromIdes.Distinct().ToList();


            foreach (string peaksName in peaksNames)
            {
                GradKoeffsWrapper_1 grd = new GradKoeffsWrapper_1();
                grd.Name = peaksName;
                grd.DetectorsAreNotEqual = false;
                grd.DetectorsAreAllLinear = false;
                grd.Equation = new List<string>();
                grd.Koeffs = new List<double>();


                List<GradKoeffsValuesWrapper_1> vals = new List<GradKoeffsValuesWrapper_1>();
                foreach (string chromIde in chromIdes)
                {
                    string det = "";
                    double conc = 0.0;
                    double resp = 0.0;
                    double vol = 0.0;
                    foreach (PeakWrapper uPf in usedPeaksFull)
                    {
                        if ((uPf.Name == peaksName) & (uPf.ChromId == chromIde))
                        {
                            det = uPf.Detector;
                            // A NaN standard concentration is stored as 0, so the point is skipped
                            // later.
                            conc = double.IsNaN(uPf.ConcStandard.Value) ? 0.0 : uPf.ConcStandard.Value;
                            resp = uPf.Area;
                            vol = uPf.Volume;
                        }
                    }
                    vals.Add(new GradKoeffsValuesWrapper_1
                                 {
                                     Name = grd.Name,
                                     ChromId = chromIde,
                                     Detector = det,
                                     Conc = conc,
                                     Resp = resp,
                                     Vol = vol
                                 });
                }
                grd.Values = vals;
                gradKoeffsWrapper.Add(grd);
            }


            foreach (GradKoeffsWrapper_1 g in gradKoeffsWrapper)
            {
                // Detectors are compared with the first point's detector, and empty ones are
                // ignored, so if the first chromatogram lacks the component no mismatch is ever
                // flagged.
                string nameDetector = g.Values.FirstOrDefault().Detector;
                foreach (var gValue in g.Values)
                {
                    if ((gValue.Detector != "") && (nameDetector != ""))
                    {
                        if (gValue.Detector != nameDetector)
                        {
                            g.DetectorsAreNotEqual = true;
                        }
                    }
                }
            }
            foreach (GradKoeffsWrapper_1 g in gradKoeffsWrapper)
            {
                if (!g.DetectorsAreNotEqual)
                {
                    // Only components without a detector mismatch are checked; they count as
                    // linear when the first point's detector contains neither the PFD nor the PPFD
                    // resource text.
                    string gdn = g.Values.FirstOrDefault().Detector;

                    if (!((gdn.ToLower().Contains(Resources.Gost34723DetectorPFD.ToLower()) | gdn.ToLower().Contains(Resources.Gost34723DetectorPPFD.ToLower()))))
                    {
                        g.DetectorsAreAllLinear = true;
                    }
                }
            }
                return gradKoeffsWrapper;
        }
        #endregion
    }
}
