/*
 * Computes a sensitivity value for each peak of the selected non-rejected chromatograms, then
 * averages it per peak name across them. Run follows a fixed order: select and wrap the
 * chromatograms, record range messages, clear old sensitivity results, attach a calibration
 * function to each peak, compute noise and sensitivity per peak, then average. Messages build up
 * in the shared ErrorList.Current, which Run clears at the start and whose text it stores on the
 * first wrapper at the end. Each wrapper pairs a chromatogram with the package's noise
 * chromatogram, or with itself when none exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rennodex.Chromatogram.Model;
using Rennodex.Chromatogram.Model.Helpers;
using Analytic3Core.CheckupCalc.Helpers;

namespace Analytic3Core.CheckupCalc
{
    public class SensitivityCalculation
    {
        #region calculate sensitivity

        [System.ComponentModel.Localizable(false)]
        public static void Run(
            ChromatogramPackage package, 
            Extras processExtras, 
            SensitivitySettings settings, 
            ParallelOptions parallelOptions, 
            ILog log)
        {
            // Messages left from an earlier run would otherwise end up in this run's
            // SensitivityMessages.
            ErrorList.Current.Clear();

            // ToList builds the wrappers once; the query creates new ChromatogramWrapper objects
            // on every enumeration, so without it the results written by later steps would sit on
            // wrappers that are then thrown away.
            var calculationChromatograms = GetCalculationChromatograms(package, settings).ToList();

            // With nothing to calculate, the method returns before any clearing, so results
            // already on the chromatograms stay as they are.
            if (!calculationChromatograms.Any())
            {
                log.Error("", null);
                return;
            }

            // This only records messages. The peaks it flags are still processed, but
            // CalcPeakNoise skips them by the same time test, so they get no new noise value.
            CheckRestrictions(calculationChromatograms, log);

            foreach (var chromatogram in calculationChromatograms)
            {
                // Removes the results tagged with SensitivityClearableAttribute before
                // PrepareFunctions and Calculate write new ones.
                chromatogram.Clear(typeof(SensitivityClearableAttribute));
            }
            
            // Order matters: calibration functions must be set before Calculate reads them, and
            // Calculate's values must exist before CalcAverages runs.
            PrepareFunctions(calculationChromatograms, package, processExtras, parallelOptions, log);
            
            Calculate(calculationChromatograms);

            CalcAverages(calculationChromatograms);
            
            // The first wrapper carries the messages for the whole run.
            calculationChromatograms.First().SensitivityMessages = ErrorList.Current.Text;
       }

        private static void CheckRestrictions(IList<ChromatogramWrapper> chromatograms, ILog log)
        {
            if (!chromatograms.Any())
            {
                return;
            }

            // GetCalculationChromatograms pairs a chromatogram with itself when no noise
            // chromatogram is found. Equality here therefore means either that fallback or that
            // the first chromatogram is itself the noise one.
            if (chromatograms.First().NoiseChromatogram.Chromatogram == chromatograms.First().Chromatogram)
            {
                ErrorList.Current.Add(Analytic3Core.Resources.SensitivityCalculation_Error_No_Noise_Chromatogram);
                log.Warn(Analytic3Core.Resources.SensitivityCalculation_Error_No_Noise_Chromatogram, OperationManager.GetAction("CacheAdd"));
            }

            // Pairs each peak that has points with its wrapper and keeps the peaks that start
            // before or end after their noise channel's time range. Names are deduplicated, so
            // names A, B, A become "A, B" in the message.
            var peakNames =
                chromatograms.SelectMany(chromatogramWrapper =>
                    chromatogramWrapper.Peaks.Where(p => p.Peak.Points != null), (chromatogramWrapper, peakWrapper) => new
                    {
                        chromatogramWrapper,
                        peakWrapper
                    })
                    .Where(a => a.peakWrapper.Peak.Points.Begin.Time < a.peakWrapper.Channel.NoiseChannel.StartTime || a.peakWrapper.Peak.Points.End.Time > a.peakWrapper.Channel.NoiseChannel.EndTime)
                    .Select(a => a.peakWrapper.Name).ToArray().Distinct().ToArray();
            if (peakNames.Any())
            {
                ErrorList.Current.Add(string.Format(Analytic3Core.Resources.SensitivityCalculation_Error_Peak_Out_Of_Noise_Chromatogram, string.Join(", ", peakNames)));
            }
        }

        /// <summary>
        /// For each wrapper, GetCalcFuncs first copies calibration functions from an area-response
        /// clone. StandardFunctions then overwrites them on peaks that name a standard, so the
        /// standard's function wins.
        /// </summary>
        private static void PrepareFunctions(IEnumerable<ChromatogramWrapper> calculationChromatograms, ChromatogramPackage package, Extras processExtras, ParallelOptions parallelOptions, ILog log)
        {
            foreach (var chromatogramWrapper in calculationChromatograms)
            {
                GetCalcFuncs(chromatogramWrapper, package, processExtras, parallelOptions, log);
                StandardFunctions(chromatogramWrapper);
            }
        }

        /// <summary>
        /// Для компанентов не являющихся стандартом другого компонента, разыменовывает стандарт и присваивает результаты.
        /// </summary>
        /// <param name="chromatogram"></param>
        private static void StandardFunctions(ChromatogramWrapper chromatogram)
        {
            foreach (var peakWrapper in chromatogram.Peaks)
            {
                // Peaks without a standard keep the function that GetCalcFuncs set.
                if (!string.IsNullOrEmpty(peakWrapper.Peak.Standard))
                {
                    // Matching is by exact name within the same chromatogram and uses the first
                    // match. If no match is found, the function copied earlier stays.
                    var sp =
                        chromatogram.Peaks
                            .FirstOrDefault(p => p.Name == peakWrapper.Peak.Standard);

                    if (sp != null)
                    {
                        // The standard's CalibrationFunc is read from the original peak, not from
                        // the area-response clone.
                        peakWrapper.Sensitivity.SensitivityCalibrationFunction = sp.Peak.CalibrationFunc;
                    }
                }
            }
        }

        /// <summary>
        /// The chromatogram and the package are both deep-cloned, so switching responses to area
        /// leaves the caller's objects unchanged.
        /// </summary>
        private static void GetCalcFuncs(ChromatogramWrapper chromatogram, ChromatogramPackage package, Extras processExtras, ParallelOptions parallelOptions, ILog log)
        {
            // The wrapped chromatogram keeps the original response types. The clone is
            // switched to area response.
            var tempChromatogram = chromatogram.Chromatogram.DeepClone();
            ChangeResponseType(tempChromatogram, PeakResponse.Area);

            var calcPackage = package.DeepClone();
            calcPackage.Chromatogram = tempChromatogram;

            // Reads the calibration functions back from the clone, where every peak now has area
            // response.
            CopyCalFuncResults(calcPackage.Chromatogram, chromatogram);
        }

        /// <summary>
        /// Builds every combination of source channel, target channel, source peak and target peak,
        /// and keeps those whose channel names and peak names both match. If names repeat, each
        /// matching pair assigns in turn and the last one wins; target peaks with no match keep
        /// their current function.
        /// </summary>
        private static void CopyCalFuncResults(Chromatogram sourceChromatogram, ChromatogramWrapper targetChromatogram)
        {
            var peaks = 
                sourceChromatogram.Channels
                    .SelectMany(sourceChannel => targetChromatogram.Channels, (sourceChannel, targetChannelWrapper) => new { sourceChannel, targetChannelWrapper })
                    .SelectMany(a => a.sourceChannel.Peaks, (a, sourcePeak) => new { a, sourcePeak} )
                    .SelectMany(a => a.a.targetChannelWrapper.Peaks, (a, targetPeakWrapper) => new { a, targetPeakWrapper })
                    .Where(a => a.a.a.sourceChannel.Name == a.a.a.targetChannelWrapper.Name && 
                        a.a.sourcePeak.Name == a.targetPeakWrapper.Name)
                    .Select(a =>  new  { SourcePeak = a.a.sourcePeak, TargetPeak = a.targetPeakWrapper } );

            foreach (var peak in peaks)
            {
                peak.TargetPeak.Sensitivity.SensitivityCalibrationFunction = peak.SourcePeak.CalibrationFunc;
            }
        }

        /// <summary>
        /// Sets the response in place on every peak of every channel.
        /// </summary>
        private static void ChangeResponseType(Chromatogram chromatogram, PeakResponse response)
        {
            var peaks = chromatogram.Channels
                                    .SelectMany(channel => channel.Peaks, (channel, peak) => peak);
            foreach (var peak in peaks)
            {
                peak.Response = response;
            }
        }

        /// <summary>
        /// Returns true as soon as one peak has a polynomial or piecewise calibration function and
        /// a response other than area. Tabular functions, or area responses, never make it return
        /// true.
        /// </summary>
        private static bool IsCalibrationNeeded(ChromatogramWrapper chromatogram)
        {
            foreach (var peakWrapper in chromatogram.Peaks)
            {
                var plynomialCalibrationFunction = peakWrapper.Peak.CalibrationFunc as PolynomialCalibrationFunction;
                var piecewiseCalibrationFunction = peakWrapper.Peak.CalibrationFunc as PiecewiseCalibrationFunction;
                if ((plynomialCalibrationFunction != null || piecewiseCalibrationFunction != null) &&
                    peakWrapper.Peak.Response != PeakResponse.Area)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Peaks are handled one at a time; each result depends only on that peak's own wrapper.
        /// </summary>
        private static void Calculate(IEnumerable<ChromatogramWrapper> chromatograms)
        {
            foreach (var peak in chromatograms.SelectMany(chromatogramWrapper => chromatogramWrapper.Peaks))
            {
                CalcPeak(peak);
            }
        }

        private static void CalcPeak(PeakWrapper peak)
        {
            // Noise must come first, because every branch below scales from SensitivityNoise.
            CalcPeakNoise(peak);

            // With no calibration function, or a tabular one on a peak that names no standard,
            // sensitivity is twice the noise times the concentration, divided by the height. For
            // example, noise 0.5, concentration 10 and height 4 give 2 × 0.5 × 10 / 4 = 2.5. A
            // height of zero gives infinity or NaN under double arithmetic.
            if (peak.Sensitivity.SensitivityCalibrationFunction == null || 
                (peak.Sensitivity.SensitivityCalibrationFunction is TabularCalibrationFunction && string.IsNullOrEmpty(peak.Peak.Standard)))
            {
                peak.Sensitivity.SensitivityValue = 2 * peak.Sensitivity.SensitivityNoise * peak.Concentration.Value / peak.Calculation.Height;

                if (Double.IsNaN(peak.Sensitivity.SensitivityValue))
                {
                    Thread.Sleep(0);
                }
            }
            else
            {
                // Tests the peak's own function, not SensitivityCalibrationFunction. A tabular
                // peak with a standard multiplies twice the noise by its K before converting it
                // with the standard's function; for example, K 3 and noise 0.5 pass a response of
                // 3 to ResponseToQuantity.
                if (peak.Peak.CalibrationFunc is TabularCalibrationFunction && !string.IsNullOrEmpty(peak.Peak.Standard))
                {
                    var fun = peak.Peak.CalibrationFunc as TabularCalibrationFunction;
                    peak.Sensitivity.SensitivityValue = peak.Sensitivity.SensitivityCalibrationFunction.ResponseToQuantity(fun.K * 2 * peak.Sensitivity.SensitivityNoise, 1).Value / peak.Calculation.Volume.Value;
                }
                else
                {
                    // In every other case, twice the noise is converted to a quantity and divided
                    // by the peak volume.
                    peak.Sensitivity.SensitivityValue =
                        peak.Sensitivity.SensitivityCalibrationFunction.ResponseToQuantity(2 * peak.Sensitivity.SensitivityNoise, 1).Value / peak.Calculation.Volume.Value;
                }
            }
        }

        private static void CalcPeakNoise(PeakWrapper peak)
        {
            var channel = peak.Channel.NoiseChannel;

            // Returns early, leaving SensitivityNoise unchanged, when the peak has no points or
            // reaches outside the noise channel's time range. CheckRestrictions reports these
            // peaks using the same test.
            if (peak.Peak.Points == null)
            {
                return;
            }
            if (peak.Peak.Points.Begin.Time < channel.StartTime || peak.Peak.Points.End.Time > channel.EndTime)
            {
                return;
            }

            // Turns the peak's start and end times into sample indexes on the noise channel. The
            // slice runs from the start index up to, but not including, the end index, so indexes
            // 100 and 150 give 50 samples.
            int startIndex = channel.TimeToIndex(peak.Peak.Points.Begin.Time, false);
            int endIndex = channel.TimeToIndex(peak.Peak.Points.End.Time, false);

            var sourceData = new double[endIndex - startIndex];

            Array.Copy(channel.Data.ToArray(), startIndex, sourceData, 0, sourceData.Length);

            NoiseCalculation.Median(sourceData, 1);
            // The detector type is derived from the channel name and selects the reference level
            // used below.
            var detectorType = NoiseCalculation.GetDetectorType(channel.Name);

            var noiseData = new DataBundle();
            NoiseCalculation.CalcNoiseOnInterval(ref noiseData, sourceData, channel, detectorType);

            // The stored noise is scaled by 1000, while the check below compares the unscaled
            // value.
            peak.Sensitivity.SensitivityNoise = noiseData.Noise * 1000;
            // Noise counts as normal when it is below the detector's level in Tables.DetNoises.
            // For DetectorType.None that level is 0, so non-negative noise is never normal there.
            // The indexer throws for a detector type that is missing from the table.
            peak.Sensitivity.SensitivityIsNoiseNormal = Tables.DetNoises[detectorType] > noiseData.Noise;
        }

        /// <summary>
        /// Groups peaks by name across all chromatograms and writes each group's mean sensitivity
        /// back to every member; values 2 and 4 for peak A give 3 on both. A NaN in any member
        /// makes the whole group's average NaN.
        /// </summary>
        private static void CalcAverages(IEnumerable<ChromatogramWrapper> chromatograms)
        {
            var groupedPeaks =
                chromatograms.SelectMany(chromatogramWrapper => chromatogramWrapper.Peaks, (chromatogramWrapper, peakWrapper) => peakWrapper).GroupBy(pw => pw.Name);
            foreach (var groupedPeak in groupedPeaks)
            {
                var average = groupedPeak.Average(peak => peak.Sensitivity.SensitivityValue);
                foreach (var peak in groupedPeak)
                {
                    peak.Sensitivity.SensitivityAverageValue = average;
                }
            }
        }

        #endregion

        #region utils

        /// <summary>
        /// Возвращает все хроматограммы рассчитываемого процесса.
        /// </summary>
        private static IEnumerable<ChromatogramWrapper> GetCalculationChromatograms(ChromatogramPackage package, SensitivitySettings settings)
        {
            // Only the first non-rejected chromatogram whose purpose is Noise serves as the noise
            // source, and every wrapper shares it.
            var noiseChromatogram =
                package.AllChromatograms.FirstOrDefault(
                    ch =>
                    ch.Purpose == ChromatogramPurpose.Noise &&
                    !ch.IsReject);

            // Includes target chromatograms, calibration chromatograms when the setting allows it,
            // and the package's own chromatogram, but excludes rejected ones. A chromatogram that
            // meets several conditions is still included once, because Where tests each element
            // once.
            return package.AllChromatograms.Where(
                    chromatogram =>
                    (chromatogram.Purpose == ChromatogramPurpose.Target ||
                     (settings.CalcCalibrationChromatograms && chromatogram.Purpose == ChromatogramPurpose.Calibration) || 
                     chromatogram == package.Chromatogram) && 
                     !chromatogram.IsReject)
                .Select(chromatogram => new ChromatogramWrapper(chromatogram, noiseChromatogram ?? chromatogram));
        }

        #endregion
    }
}
