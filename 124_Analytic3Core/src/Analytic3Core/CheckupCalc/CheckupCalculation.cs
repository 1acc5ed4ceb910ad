/*
 * Runs a repeatability check over a package of chromatograms: it picks the non-noise, non-rejected
 * ones, wraps each with the package's noise chromatogram, and writes all results back onto those
 * shared wrapper objects. Run clears earlier values first. It then computes, for each component on
 * each channel, averages, sample standard deviations and relative deviations across chromatograms,
 * and flags outlying peaks against a table threshold. The first chromatogram in the list is the
 * base: its checkup and leading peaks decide which components are processed, and it supplies the
 * concentrations used for detection limits. When settings ask, detection limits follow per peak
 * from channel noise and are averaged per channel and component; last, a leading peak is chosen
 * and its response series and chart title built.
 */
using Rennodex.Chromatogram.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.Linq;
using Analytic3Core.CheckupCalc.Helpers;

namespace Analytic3Core.CheckupCalc
{
    /// <summary>
    /// Класс для выполнения расчёта величин
    /// </summary>
    public static class CheckupCalculation
    {
        /// <summary>
        /// Used only in CalcLimit's volume-percent branch, where it stands as the gas constant in
        /// the ideal-gas mass V·p·M/(R·T).
        /// </summary>
        const double R = 8.31451e+6;

        /// <summary>
        /// Steps depend on order: anomaly flags from ComponentwiseCalc must exist before the
        /// anomaly lists are built, and limits are averaged only after every peak's limit is set.
        /// checkCancel is accepted but not invoked here.
        /// </summary>
        internal static void Run(ChromatogramPackage package, CheckupSettings settings, System.Action checkCancel)
        {
            #region Определение выбранных хроматограмм
            // ToList materialises the lazy Select so every later step works on the same wrapper
            // instances. Re-enumerating the query would build fresh wrappers and lose the values
            // written onto them.
            var chromatograms = GetChromatogramsForCalc(package).ToList();

            // With no eligible chromatogram, nothing is cleared or computed.
            if (!chromatograms.Any())
            {
                return;
            }
            #endregion

            #region Очистка существующих расчётных величин
            // Called before ComponentwiseCalc so the reset happens ahead of the new values being
            // written.
            ClearCalcs(chromatograms);
            #endregion

            #region Попланговый расчёт
            ComponentwiseCalc(chromatograms);
            #endregion

            #region Обнаружение аномальных пиков
            // Only the first chromatogram's checkup or leading peaks are taken, ordered by
            // retention time.
            var leadingPeaks = chromatograms[0].Peaks.Where(p => p.IsCheckup || p.IsLeading).OrderBy(p => p.Peak.Retention.Time.Value).ToList();

            foreach (var checkupPeak in leadingPeaks)
            {
                // Local copy captured by the lambda below.
                var peakOfLeading = checkupPeak;
                // Each peak receives the anomalous peaks from the same list that share its name,
                // which can include itself. It relies on the flags set by DetectAnormalPeaks
                // during ComponentwiseCalc.
                checkupPeak.AnormalPeaks = leadingPeaks.Where(p => (p.IsAreaAnormal || p.IsHeightAnormal || p.IsTimeAnormal) && p.Name == peakOfLeading.Name).ToList();
            }
            #endregion

            #region Подсчёт пределов обнаружения
            // Limits are computed first and averaged afterwards, because CalcAverageLimits reads
            // each peak's DetectingLimit and AnalysisSensivity.
            if (settings.CalcLimits)
            {
                CalcLimits(settings, chromatograms);
                CalcAverageLimits(chromatograms);
            }
            #endregion

            #region Построение графика
            // Prefers a leading peak, falls back to the first checkup peak, and otherwise uses an
            // empty placeholder wrapper, so the code below never sees null.
            var leadingPeak = leadingPeaks.FirstOrDefault(p => p.IsLeading) ?? leadingPeaks.FirstOrDefault() ?? new PeakWrapper(new Peak(), new ChannelWrapper(new Channel()), new Component(), new ChromatogramWrapper(new Chromatogram()));
            // A checkup peak picked as the fallback is marked leading on the shared wrapper.
            leadingPeak.IsLeading = true;

            // One entry per chromatogram peak that matches the leading peak's name and channel
            // name and belongs to that chromatogram, ordered by analysis date. Value is the peak's
            // response in its own Response mode, area or height.
            var varyingLeadingPeaks = chromatograms
                .SelectMany(chromatogram => chromatogram.Peaks, (chromatogram, peak) => new { chromatogram, peak })
                .Where(a => (a.peak.Chromatogram == a.chromatogram &&
                             a.peak.Name == leadingPeak.Name &&
                            a.peak.Channel.Name == leadingPeak.Channel.Name))
                .OrderBy(a => a.chromatogram.Chromatogram.AnalyseDate)
                .Select(a => new
                {
                    Value = Rennodex.Chromatogram.Model.PeakExtension.Response(a.peak.Peak, a.peak.Peak.Response),
                    Response = a.peak.Peak.Response,
                    AnalyseTime = a.chromatogram.Chromatogram.AnalyseDate.ToString("dd.MM.yyyy HH:mm:ss"),
                    Number = a.chromatogram.Chromatogram.Number
                })
                .ToList();

            // {0} is the peak name, {1} the channel name, and {2} the Russian word for area or
            // height, chosen by the leading peak's Response.
            string title = string.Format("График изменения {2} пика [{0}-{1}]", leadingPeak.Name, leadingPeak.Channel.Name,
                leadingPeak.Peak.Response == PeakResponse.Area ? "площади" : "высоты");
            #endregion
        }

        /// <summary>
        /// Проверка соответствия режимов хроматограмм режиму базового хроматограммы
        /// </summary>
        /// <param name="chromatograms">Список хроматограмм</param>
        private static void CheckModesEquals(IList<ChromatogramWrapper> chromatograms)
        {
            // Nothing to compare against when the list is empty.
            if (!chromatograms.Any())
            {
                return;
            }

            // Parses the first chromatogram's instrument XML as the reference; XElement.Parse
            // throws on malformed XML.
            var basRoot = XElement.Parse(chromatograms.First().Chromatogram.InstrumentXml);

            // пока поддерживаем модель только ПМ-3
            if (basRoot.Name != "PM3State")
            {
                return;
            }

            // Both sides are stripped the same way so that the removed elements do not count as
            // differences.
            RemoveNodes(basRoot);

            var errorNumbers = new List<string>();

            foreach (var chromatogram in chromatograms)
            {
                // Each chromatogram's XML is parsed afresh and stripped. The first chromatogram is
                // compared as well and matches its own reference.
                var root = XElement.Parse(chromatogram.Chromatogram.InstrumentXml);
                RemoveNodes(root);
                var comparer = new XNodeEqualityComparer();

                // XNodeEqualityComparer compares the trees deeply, covering element names,
                // attributes and content.
                if (!comparer.Equals(basRoot, root))
                {
                    // Mismatching chromatograms are reported by analysis date rather than number.
                    errorNumbers.Add(chromatogram.Chromatogram.AnalyseDate.ToString("dd.MM.yyyy HH:mm:ss"));
                }
            }

            if (errorNumbers.Any())
            {
                // One combined message lists all mismatching dates.
                ErrorList.Current.Add(string.Format("Несоответствие режимов хроматограмм {0}, режиму шумовой хроматограммы.", string.Join(", ", errorNumbers)));
            }
        }

        /// <summary>
        /// Удаление из XML элемента, содержащего шумовые характеристики 
        /// </summary>
        private static void RemoveNodes(XElement element)
        {
            // Element returns only the first direct child with that name, so only the first "J"
            // and the first "I" are removed, in place.
            var jnode = element.Element("J");
            if (jnode != null)
            {
                jnode.Remove();
            }

            var inode = element.Element("I");
            if (inode != null)
            {
                inode.Remove();
            }
        }

        private static void ClearCalcs(IEnumerable<ChromatogramWrapper> chromatograms)
        {
            foreach (var chromatogram in chromatograms)
            {
                chromatogram.Clear(typeof(CheckupClearableAttribute));
            }
        }

        /// <summary>
        /// Peaks are grouped by the channel name joined directly to the peak name, and peaks with
        /// an empty name are skipped. Every peak in a group gets the group mean of DetectingLimit
        /// and of AnalysisSensivity. For example, limits 1, 2 and 3 make each peak's
        /// AverageDetectingLimit 2, and a single NaN limit makes the whole mean NaN.
        /// </summary>
        private static void CalcAverageLimits(IEnumerable<ChromatogramWrapper> chromatograms)
        {
            var groups = chromatograms
                .SelectMany(chromatogram => chromatogram.Channels, (chromatogram, channel) => new { chromatogram, channel })
                .SelectMany(a => a.channel.Peaks, (ch, peak) => new { ch, peak })
                .Where(a => !string.IsNullOrEmpty(a.peak.Name))
                .GroupBy(a => a.ch.channel.Name + a.peak.Name, a => a.peak);

            foreach (var group in groups)
            {
                foreach (var peakchannel in group)
                {
                    peakchannel.AverageDetectingLimit = group.Average(xpeakchannel => xpeakchannel.DetectingLimit);
                    peakchannel.AverageAnalysisSensivity = group.Average(xpeakchannel => xpeakchannel.AnalysisSensivity);
                }
            }
        }

        /// <summary>
        /// Computes DetectingLimit for every permanent peak on integrable channels that have a
        /// noise channel. Errors go to ErrorList, and only the component-reference checks stop the
        /// whole calculation.
        /// </summary>
        private static void CalcLimits(CheckupSettings settings, IList<ChromatogramWrapper> chromatograms)
        {
            if (!chromatograms.Any())
            {
                return;
            }

            Components user = null;

            // Only the volume-percent unit needs molar masses, so the component reference is built
            // only then, and user stays null otherwise.
            if (settings.ConcentrationUnit == ConcentrationUnits.ob)
            {
                if (string.IsNullOrEmpty(settings.ReferenceName))
                {
                    ErrorList.Current.Add("Не выбран справочник компонентов.");
                    return;
                }

                user = new Components();

                // An empty reference aborts all limits, because every volume-percent limit needs a
                // molar mass.
                if (!user.Any())
                {
                    ErrorList.Current.Add(string.Format("Справочник {0} не содержит компонентов.", settings.ReferenceName));
                    return;
                }
            }

            // Integrable channels with no noise channel are named once here; the loop below
            // silently skips them.
            var noiseChannelsError =
                chromatograms.SelectMany(chrom => chrom.Channels, (chrom, channel) => new { chrom, channel })
                .Where(a => a.channel.IsIntegrable && a.channel.NoiseChannel == null)
                .Select(a => a.channel.Name)
                .Distinct().ToList();

            if (noiseChannelsError.Any())
            {
                ErrorList.Current.Add(string.Format("Для каналов:{0} отсутствуют соответствующие каналы на шумовой хроматограмме, расчёт пределов для этих каналов невозможен.", string.Join(", ", noiseChannelsError)));
            }

            foreach (var chromatogram in chromatograms)
            {
                double flow = settings.GasFlow;
                // Either source is multiplied by 1000 before use, so 101.325 becomes 101325.
                var pressure = ((settings.AmbientPressureFromDetector) ? chromatogram.Chromatogram.AmbientPressure : UnitsConverter.TokPa(settings.Pressure)) * 1000;
                // Taken as degrees Celsius, since CalcLimit adds 273.15.
                double temperature = settings.AmbientTemperatureFromDetector ? chromatogram.Chromatogram.AmbientTemperature : settings.Temperature;

                foreach (var channel in chromatogram.Channels.Where(channel => channel.IsIntegrable))
                {
                    var noiseChannel = channel.NoiseChannel;

                    if (noiseChannel == null)
                    {
                        continue;
                    }

                    // The noise voltage of the paired noise channel becomes the noise term of
                    // every peak's limit on this channel.
                    var sh = noiseChannel.NoiseInVolts;

                    foreach (var peak in channel.Peaks.Where(peak => peak.IsPermanent))
                    {
                        // Stays NaN unless the reference has a mass for this peak, so a missing
                        // mass makes this peak's volume-percent limit NaN.
                        double molarMass = double.NaN;

                        if (user != null)
                        {
                            var comp = user[peak.Name];
                            molarMass = comp != null && comp.MolarMass != null ? comp.MolarMass.Value : double.NaN;
                            // Missing entries are reported only for the leading peak; other peaks
                            // just carry NaN.
                            if (peak.IsLeading)
                            {
                                if (comp == null && settings.ConcentrationUnit == ConcentrationUnits.ob)
                                {
                                    ErrorList.Current.Add(string.Format("Компонент {0} отсутствует в справочнике компонентов. Расчёт предела невозможен.", peak.Name));
                                }
                                else
                                {
                                    // user is non-null only in volume-percent mode, so comp is
                                    // non-null in this branch.
                                    if (!comp.MolarMass.HasValue)
                                    {
                                        ErrorList.Current.Add(string.Format("Для компонента {0} не определена молярная масса.", peak.Name));
                                    }
                                }
                            }                        
                        }

                        // Concentration always comes from the matching peak of the first
                        // chromatogram, whichever chromatogram is being processed, and is NaN when
                        // there is no match.
                        var concentrationPeak = chromatograms[0].Peaks.FirstOrDefault(p => p.IsEquals(peak));
                        var concentration = concentrationPeak != null ? concentrationPeak.Concentration.Value : double.NaN;

                        // Settings volume divided by 1000, so 1000 becomes 1.
                        var volume = settings.Volume/ 1000;

                        // This peak's own calculated area and height are passed into the averArea
                        // and averHeight parameters.
                        CalcLimit(settings, peak, concentration, sh, volume, molarMass, flow,
                            pressure, temperature, peak.Peak.Calculation.Area, peak.Peak.Calculation.Height);
                    }
                }
            }
        }

        private static void CalcLimit(CheckupSettings settings, PeakWrapper peak, double concentration, double noise, double volume, double molarMass,
            double gasFlow, double pressure, double temperature, double averArea, double averHeight)
        {
            // The detector is inferred from the channel name's prefix, which picks the formula and
            // coefficient.
            var det = GetDetectorType(peak.Channel.Name);

            // Area and height are divided by 1000 before entering every formula below.
            double averArea1 = averArea / 1000;
            double averHeight1 = averHeight / 1000;

            // NotCalc leaves DetectingLimit and its units as they were. Double division by a zero
            // area or height gives infinity, or NaN when the numerator is also zero.
            switch (settings.CalcLimitsMode)
            {
                case CalcLimitsMode.NotCalc:
                    break;
                case CalcLimitsMode.Standard:
                    switch (settings.ConcentrationUnit)
                    {
                        case ConcentrationUnits.mgml:
                            // Worked case: concentration 1, volume 1, Division 9 and
                            // DivisionCoefficient 1 give c = 0.001 and q = 1·0.001/10·1 = 0.0001.
                            double c = concentration / 1000;
                            double q = volume * (c / (settings.Division + 1)) * settings.DivisionCoefficient;

                            if (det == DetectorType.Dtp || det == DetectorType.Dtx)
                            {
                                // Limit = 2·noise·coefficient·q divided by the scaled area times
                                // gasFlow/60.
                                peak.DetectingLimit = (2 * (noise * Tables.DetCoefs[det])) * q / (averArea1 * gasFlow / 60.0);
                                peak.DetectingLimitUnits = "г/мл";
                            }
                            else if (det == DetectorType.Pdd)
                            {
                                // Same form as above but without the flow term.
                                peak.DetectingLimit = 2 * (noise * Tables.DetCoefs[det]) * q / (averArea1);
                                peak.DetectingLimitUnits = "г/с";
                            }
                            else
                            {
                                // Other detectors use no table coefficient, which is the same as a
                                // factor of 1.
                                peak.DetectingLimit = (2 * noise) * q / (averArea1);
                                peak.DetectingLimitUnits = "г/с";
                            }
                            break;
                        case ConcentrationUnits.ob:

                            // Mass from the ideal gas law: volume·pressure·molar mass over
                            // R·absolute temperature, times the diluted fraction.
                            // 0.01·concentration turns percent into a fraction, so 10 becomes 0.1
                            // before division by Division+1.
                            double mdsFromConc = (volume * pressure * molarMass * settings.DivisionCoefficient * (0.01 * concentration / (settings.Division + 1))) / (R * (temperature + 273.15));

                            if (det == DetectorType.Dtp || det == DetectorType.Dtx)
                            {
                                peak.DetectingLimit = (2 * (noise * Tables.DetCoefs[det])) * mdsFromConc / (averArea1 * gasFlow / 60.0);
                                peak.DetectingLimitUnits = "г/мл";
                            }
                            else if (det == DetectorType.Pdd)
                            {
                                peak.DetectingLimit = (2 * (noise * Tables.DetCoefs[det])) * mdsFromConc / (averArea1);
                                peak.DetectingLimitUnits = "г/с";
                            }
                            else
                            {
                                peak.DetectingLimit = 2 * noise * mdsFromConc / (averArea1);
                                peak.DetectingLimitUnits = "г/с";
                            }
                            break;
                        default:
                            // Throws for any concentration unit besides the two handled.
                            throw new ArgumentOutOfRangeException();
                    }
                    break;
                // This mode uses peak height and the raw concentration, without flow, volume or
                // molar mass, and reports volume percent.
                case CalcLimitsMode.VolumePercents:
                    switch (det)
                    {
                        case DetectorType.Dtp:
                        case DetectorType.Dtx:
                        case DetectorType.Pdd:
                            peak.DetectingLimit = 2 * (noise * Tables.DetCoefs[det]) * concentration / averHeight1;
                            break;
                        default:
                            peak.DetectingLimit = 2 * (noise) * concentration / averHeight1;
                            break;
                    }

                    peak.DetectingLimitUnits = "oб.%";
                    break;


                default:
                    // Throws for any other limits mode.
                    throw new ArgumentOutOfRangeException();
            }
        }

        [SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
        private static void ComponentwiseCalc(IList<ChromatogramWrapper> chromatograms)
        {
            // The first chromatogram is the base whose peaks choose which components are checked.
            var basePackage = chromatograms.FirstOrDefault();

            if (basePackage == null)
            {
                return;
            }

            // Integrable channels from all chromatograms, grouped by channel name.
            var groupedChannels = chromatograms.SelectMany(chm => chm.Channels, (chm, chan) => new { chm, chan }).Where(a => a.chan.IsIntegrable).Select(a => a.chan).GroupBy(channel => channel.Name).ToList();

            var groupedPeaks = new List<IGrouping<string, PeakWrapper>>();
            // Within each channel-name group, a permanent peak is kept only if the base
            // chromatogram's same-named integrable channel has a checkup or leading peak of the
            // same name. Kept peaks are then grouped by name, so a group is one component on one
            // channel across chromatograms. For example, peak X flagged in the base channel A and
            // present in three chromatograms forms a group of three.
            foreach (var list in groupedChannels.Select(chGroup => chGroup.ToList()
                .SelectMany(channel => channel.Peaks, (channel, peak) => new { channel, peak })
                .Where(a => a.peak.IsPermanent)
                .Where(a => basePackage.Channels
                    .Where(mChannel => mChannel.IsIntegrable && mChannel.Name == a.channel.Name)
                    .SelectMany(mChannel => mChannel.Peaks, (mChannel, mPeak) => new { mChannel, mPeak })
                    .Where(d => d.mPeak.Name == a.peak.Name)
                    .Where(d => d.mPeak.IsCheckup || d.mPeak.IsLeading)
                    .Select(e => e.mPeak)
                    .Any())
                .Select(a => a.peak)
                .GroupBy(peak => peak.Name)
                .ToList()))
            {
                groupedPeaks.AddRange(list);
            }

            foreach (var pgroup in groupedPeaks)
            {
                CalcComponentsGroup(pgroup.ToList());
            }
        }

        /// <summary>
        /// Runs the first averages, the anomaly flags and the relative deviations, then averages
        /// again. The second CalcAverages runs after DetectAnormalPeaks has set flags, so its
        /// without-anomaly averages exclude the flagged peaks.
        /// </summary>
        private static void CalcComponentsGroup(IList<PeakWrapper> peaks)
        {
            CalcAverages(peaks);
            DetectAnormalPeaks(peaks);            
            CalcComponentRelativeMDS(peaks);
            CalcComponentRelativeMDS(peaks);
            CalcAverages(peaks);
        }

        /// <summary>
        /// A peak counts as normal only when none of its time, area and height flags is set.
        /// </summary>
        private static IList<PeakWrapper> GetNormalPeaks(IEnumerable<PeakWrapper> peaks)
        {
            return peaks.Where(p => !p.IsTimeAnormal && !p.IsAreaAnormal && !p.IsHeightAnormal).ToList();
        }

        /// <summary>
        /// Each group member receives the same plain means and the same means over normal peaks. A
        /// peak without Points adds NaN to the time mean, making it NaN. Areas 10, 12 and 14 give
        /// 12, and an empty normal set leaves the without-anomaly means at NaN.
        /// </summary>
        private static void CalcAverages(IList<PeakWrapper> peaks)
        {
            var normal = GetNormalPeaks(peaks);

            var time = double.NaN;
            var area = double.NaN;
            var height = double.NaN;
            var tineWithoutAnormals = double.NaN;
            var areaWithoutAnormals = double.NaN;
            var heightWithoutAnormals = double.NaN;

            if (normal.Any())
            {
                tineWithoutAnormals = normal.Select(p => p.Points == null ? double.NaN : p.Points.Top.Time).Average();
                areaWithoutAnormals = normal.Select(p => p.Calculation.Area).Average();
                heightWithoutAnormals = normal.Select(p => p.Calculation.Height).Average();
            }

            if (peaks.Any())
            {
                time = peaks.Select(p => p.Points == null ? double.NaN : p.Points.Top.Time).Average();
                area = peaks.Select(p => p.Calculation.Area).Average();
                height = peaks.Select(p => p.Calculation.Height).Average();
            }

            foreach (var p in peaks)
            {
                p.AverageTime = time;
                p.AverageArea = area;
                p.AverageHeight = height;
                p.AverageTimeWithoutAnormals = tineWithoutAnormals;
                p.AverageAreaWithoutAnormals = areaWithoutAnormals;
                p.AverageHeightWithoutAnormals = heightWithoutAnormals;
            }
        }

        /// <summary>
        /// Stores on every peak the relative standard deviation, in percent, of time, area and
        /// height, both over all peaks and over normal peaks only; NaN remains where the set is
        /// empty.
        /// </summary>
        private static ParamsBundle CalcComponentRelativeMDS(IList<PeakWrapper> peaks)
        {
            var timeMDS = double.NaN;
            var areaMDS = double.NaN;
            var heightMDS = double.NaN;

            var timeMDSWithoutAnormals = double.NaN;
            var areaMDSWithoutAnormals = double.NaN;
            var heightMDSWithoutAnormals = double.NaN;

            var normal = GetNormalPeaks(peaks);

            if (peaks.Any())
            {
                timeMDS = CalcParameterRelativeMDS(peaks.Select(p => p.Points == null ? double.NaN : p.Points.Top.Time).ToArray());
                areaMDS = CalcParameterRelativeMDS(peaks.Select(p => p.Calculation.Area).ToArray());
                heightMDS = CalcParameterRelativeMDS(peaks.Select(p => p.Calculation.Height).ToArray());
            }

            if (normal.Any())
            {
                timeMDSWithoutAnormals = CalcParameterRelativeMDS(normal.Select(p => p.Points == null ? double.NaN : p.Points.Top.Time).ToArray());
                areaMDSWithoutAnormals = CalcParameterRelativeMDS(normal.Select(p => p.Calculation.Area).ToArray());
                heightMDSWithoutAnormals = CalcParameterRelativeMDS(normal.Select(p => p.Calculation.Height).ToArray());
            }

            foreach (var p in peaks)
            {
                p.TimeRelativeMDS = timeMDS;
                p.AreaRelativeMDS = areaMDS;
                p.HeightRelativeMDS = heightMDS;

                p.TimeRelativeMDSWithoutAnormals = timeMDSWithoutAnormals;
                p.AreaRelativeMDSWithoutAnormals = areaMDSWithoutAnormals;
                p.HeightRelativeMDSWithoutAnormals = heightMDSWithoutAnormals;
            }

            return new ParamsBundle()
            {
                Area = areaMDS,
                Height = heightMDS,
                Time = timeMDS
            };
        }

        /// <summary>
        /// Stores the sample standard deviations of time, area and height on every peak and returns
        /// them, serving as the divisors in DetectAnormalPeaks.
        /// </summary>
        private static ParamsBundle CalcComponentMDS(IList<PeakWrapper> peaks)
        {
            var timeMDS = CalcParameterMDS(peaks.Select(p => p.Points == null ? double.NaN : p.Points.Top.Time).ToArray());
            var areaMDS = CalcParameterMDS(peaks.Select(p => p.Calculation.Area).ToArray());
            var heightMDS = CalcParameterMDS(peaks.Select(p => p.Calculation.Height).ToArray());

            foreach (var p in peaks)
            {
                p.TimeMDS = timeMDS;
                p.AreaMDS = areaMDS;
                p.HeightMDS = heightMDS;
            }

            return new ParamsBundle()
            {
                Area = areaMDS,
                Height = heightMDS,
                Time = timeMDS
            };
        }

        /// <summary>
        /// A peak is flagged when its distance from the group mean, divided by the group's sample
        /// standard deviation, reaches the table threshold. Example: areas 10, 12 and 14 give mean
        /// 12 and deviation 2, so the peak at 14 scores 1.0. With one peak, or identical values,
        /// this is 0/0 = NaN, which never satisfies &gt;=, so nothing is flagged. Flags are only
        /// ever set here, never cleared.
        /// </summary>
        private static void DetectAnormalPeaks(IList<PeakWrapper> peaks)
        {
            var smdsRelative = CalcComponentMDS(peaks);
            var timeAverage = peaks.Select(p => p.Points == null ? double.NaN : p.Points.Top.Time).Average();
            var areaAverage = peaks.Select(p => p.Calculation.Area).Average();
            var heightAverage = peaks.Select(p => p.Calculation.Height).Average();

            foreach (var p in peaks)
            {
                var ta = Math.Abs((p.Points == null ? double.NaN : p.Points.Top.Time) - timeAverage) / smdsRelative.Time;
                var aa = Math.Abs(p.Calculation.Area - areaAverage) / smdsRelative.Area;
                var ha = Math.Abs(p.Calculation.Height - heightAverage) / smdsRelative.Height;


                // The threshold is looked up by group size; sizes missing from the table fall back
                // to the last value in Tables.Anormals.Values.
                var tableAnormal = Tables.Anormals.ContainsKey(peaks.Count)
                    ? Tables.Anormals[peaks.Count]
                    : Tables.Anormals.Values.Last();

                if (ta >= tableAnormal)
                {
                    p.IsTimeAnormal = true;
                }
                if (ha >= tableAnormal)
                {
                    p.IsHeightAnormal = true;
                }
                if (aa >= tableAnormal)
                {
                    p.IsAreaAnormal = true;
                }
            }
        }

        /// <summary>
        /// Relative standard deviation in percent, 100·s/mean: 10, 12 and 14 give 100/12·2 ≈ 16.67.
        /// Empty input gives NaN, and a zero mean gives infinity, or NaN when s is also 0.
        /// </summary>
        private static double CalcParameterRelativeMDS(double[] values)
        {
            if (values.Count() == 0)
            {
                return double.NaN;
            }

            var smdp = CalcParameterMDS(values);
            var average = values.Average();

            return (100 / average) * smdp;
        }

        private static double CalcParameterMDS(double[] values)
        {
            // Fewer than two values give 0 instead of NaN, so a single peak has zero deviation.
            if (values.Count() < 2)
            {
                return 0.0;
            }

            var average = values.Average();
            var n = values.Count();

            // Sample standard deviation with n−1: for 10, 12 and 14 the squared deviations sum to
            // 8, and sqrt(8/2) = 2.
            var sum1 = values.Sum(yi => Math.Pow(yi - average, 2));
            return Math.Sqrt(sum1 / (n - 1));
        }

        /// <summary>
        /// Returns the first enum value, in Enum.GetValues order, whose converter text is a
        /// case-sensitive prefix of the channel name. With no match, FirstOrDefault yields the
        /// enum's zero value.
        /// </summary>
        private static DetectorType GetDetectorType(string detectorName)
        {
            if (string.IsNullOrEmpty(detectorName))
            {
                return DetectorType.None;
            }
            return Enum.GetValues(typeof(DetectorType)).Cast<DetectorType>().Select(det => new { det, detName = TypeDescriptor.GetConverter(det).ConvertToString(det) }).Where(a => a.detName != null && detectorName.StartsWith(a.detName)).Select(a => a.det).FirstOrDefault();
        }

        /// <summary>
        /// The first chromatogram marked Noise supplies noise for all others, or
        /// package.Chromatogram when none is marked. The result is lazy and builds new wrappers on
        /// each enumeration.
        /// </summary>
        private static IEnumerable<ChromatogramWrapper> GetChromatogramsForCalc(ChromatogramPackage package)
        {
            var noiseChromatogram = package.AllChromatograms.FirstOrDefault(chr => chr.Purpose == ChromatogramPurpose.Noise) ??
                                    package.Chromatogram;

            return package.AllChromatograms.Where(chromatogram => chromatogram.Purpose != ChromatogramPurpose.Noise && !chromatogram.IsReject).Select(chromatogram => new ChromatogramWrapper(chromatogram, noiseChromatogram));
        }
    }
}
