/*
 * Builds the device method from A4MSD settings, supplies default settings, derives the analysis
 * time and mass bounds, and checks a built method against its settings. ToDeviceMethod gets the
 * analysis time first, passes it to GetClassicSegments, converts each segment's scans through
 * MSDHelper, and runs SetupMatchingIds last, because it reads the segments already filled in.
 * CheckDeviceMethod gathers the messages of the length checks into one newline-separated string,
 * which is empty when neither check finds anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rennodex.A4MSD.Model.Classes;
using Rennodex.A4MSD.Model.Classes.Modes;
using Rennodex.A4MSD.Model.Properties;

namespace Rennodex.A4MSD.Model.Utils
{
    public static class MSDSettingsHelper
    {
        /// <summary>
        /// numScanInGroup restarts at 0 for each segment and runs across all elementary scans of
        /// all its setup scans, while index + 1 gives the 1-based position of the setup scan. The
        /// lambda captures the counter, and it advances only when ToArray enumerates the query.
        /// </summary>
        private static DeviceScan[] ToDeviceScans(Segment segment, ushort numSegment)
        {
            var numScanInGroup = 0;

            return segment.Scans.SelectMany((a, index) => MSDHelper.ToDeviceScans(a, numSegment, (ushort)(index + 1), ref numScanInGroup))
                .ToArray();
        }

        /// <summary>
        /// chromTime sets the analysis length only when AnalysisLengthType is 1;
        /// scanLengthConverter is handed to GetClassicSegments unchanged.
        /// </summary>
        public static DeviceMethod ToDeviceMethod(A4MSDSettings settings, double chromTime, bool haveDirectInput, Func<ScanConvertParam, double> scanLengthConverter)
        {
            var method = new DeviceMethod();
            var analysisLength = GetAnalysisTime(settings, chromTime);
            method.AnalysisTime = analysisLength;
            // For old-version settings only the classic registration type decides centroid mode;
            // otherwise any ModeType other than 1 also turns it on.
            if (settings.OldVersion)
                method.IsCentroid = settings.ClassicMode.RegistrationType == 2;//взять сентроид из классического режима
            else
                method.IsCentroid = settings.ModeType != 1 || settings.ClassicMode.RegistrationType == 2;//взять сентроид из классического режима
            method.SamplesPerMass = 15;
            method.IonSourceTemperature = settings.IonSourceTemp;
            method.TransitionLineTemperature = settings.TransferLineTemp;

            method.CalibrationGas = settings.CalibrationGasType;
            // The chemical ionization block is attached only for IonizationType 2; for other types
            // ChemicalIonization is not set here.
            if (settings.IonizationType == 2)
                method.ChemicalIonization = new DeviceChemicalIonization
                {
                    GasReagent = settings.GasReagentType,
                    GasReagentInlet = settings.GasReagentInlet,
                    GasReagentFlow = settings.GasReagentFlow,
                };

            // Isoterms are copied into a new array only when the device has direct input and the
            // settings enable it.
            if (haveDirectInput && settings.DirectInput.IsUse)
                method.DirectInputIsoterms = settings.DirectInput.Isoterms.ToArray();

            var segments = settings.GetClassicSegments(analysisLength, scanLengthConverter);

            // Segment numbers are 0-based positions in the GetClassicSegments result; emission
            // current and gain are sent only when marked custom and are null otherwise.
            method.Segments = segments.Select((a, numSegment) =>
                new DeviceSegment
                {
                    BeginTime = a.BeginTime,
                    EmissionCurrent = a.IsCustomEmissionCurrent ? a.EmissionCurrent : null,
                    Gain = a.IsCustomGain ? a.Gain : null,
                    IsCatodeOn = a.IsCatodeOn,
                    Scans = ToDeviceScans(a, (ushort)numSegment)
                })
                .ToArray();

            // Must run after Segments is assigned, because it reads every scan's
            // OriginalScanIndexes and ids.
            SetupMatchingIds(method);

            return method;
        }

        /// <summary>
        /// Overload with no chromatograph time limit (double.MaxValue), no direct input and a null
        /// length converter; with AnalysisLengthType 1 the resulting AnalysisTime is
        /// double.MaxValue.
        /// </summary>
        public static DeviceMethod ToDeviceMethod(this A4MSDSettings settings)
        {
            return ToDeviceMethod(settings, double.MaxValue, false, null);
        }

        private static void SetupMatchingIds(DeviceMethod deviceMethod)
        {
            // Maps each original scan index to the ids of all device scans derived from it.
            var scansByIndexes = new Dictionary<int, List<uint>>();

            foreach (var scan in deviceMethod.Segments.SelectMany(a => a.Scans))
                foreach (var index in scan.OriginalScanIndexes)
                {
                    List<uint> list;
                    if (!scansByIndexes.TryGetValue(index, out list))
                        scansByIndexes[index] = list = new List<uint>();
                    list.Add(MSDHelper.GetScanId(scan));
                }

            var sorted = scansByIndexes.OrderBy(a => a.Key).ToArray();
            if (sorted.Length > 0)
            {
                // Starting from -1, each sorted key must exceed the previous one by exactly 1, so
                // the indexes must be 0..n-1 with no gaps: keys 0,1,2 end at 2, keys 0,1,3 drop to
                // -1 at 3, and keys starting at 1 fail at once. Once the value is -1 no later key
                // can recover, since keys are unique and ascending.
                var ind = sorted.Select(a => a.Key)
                    .Aggregate(-1, (acc, c) => c - acc == 1 ? c : -1);
                if (ind < 0)
                    throw new MSDException("Ошибка в методике - индексы сканов имеют пропуск");
            }

            // MatchingIds[i] lists, in ascending order, the ids of the device scans built from
            // original scan i; with no indexes it is an empty array.
            deviceMethod.MatchingIds = sorted.Select(a => a.Value.OrderBy(b => b).ToArray()).ToArray();
        }

        public static double GetAnalysisTime(A4MSDSettings settings, double chromTime)
        {
            // Type 1 uses the chromatograph time, 3 the user length and 2 the direct input
            // program; any other value throws MSDException.
            switch (settings.AnalysisLengthType)
            {
                case 1:
                    return chromTime;
                case 3:
                    return settings.UserAnalysisLength;
                case 2:
                    return GetDirectInputTime(settings.DirectInput);
                default:
                    throw new MSDException(string.Format("Неизвестный тип времени анализа {0}", settings.AnalysisLengthType));
            }
        }

        public static double GetDirectInputTime(DirectInput directInput)
        {
            // lastValue accumulates the ramp times of all isoterms, not only of the last one.
            var lastValue = 0.0;
            var totalTime = 0.0;

            //на классике начинаем с 50, т.к. нагревание ввода начинается только после остыгвания колонки до 50 град.
            //оценить снизу -- грубо, зато можно обеспечить через дин.вед 
            var isClassic = directInput.Type == 1;
            var curValue = isClassic ? 50.0 : 50.0;

            foreach (var isoterm in directInput.Isoterms)
            {
                // Ramp time is the temperature change divided by the isoterm speed.
                lastValue += Math.Abs(isoterm.Value - curValue) / isoterm.Speed;
                curValue = isoterm.Value;
                totalTime += isoterm.Time;
            }

            // Example: one isoterm with Value 150, Speed 10 and Time 120 gives a ramp of |150 -
            // 50| / 10 = 10 and totalTime 120; for type 1 the result is 120 / 60 + 10 / 60 ≈
            // 2.167.
            return totalTime / 60 + (isClassic ? lastValue / 60: lastValue); //лишнее на опускание не добавляем для классики (чтобы с Агилентом сходилось)
        }

        #region Default settings
        /// <summary>
        /// Each call builds new objects, so a caller can change the result without affecting later
        /// defaults.
        /// </summary>
        public static A4MSDSettings DefaultSettings()
        {
            return new A4MSDSettings
            {
                AnalysisLengthType = 1,
                UserAnalysisLength = 5,
                IonSourceTemp = 100,
                TransferLineTemp = 0,
                IonizationType = 1,
                GasReagentType = 0,
                GasReagentFlow = 0,
                GasReagentInlet = 1,
                CalibrationGasType = 3,
                ModeType = 1,
                DirectInput = DefaultDirectInput(),
                ClassicMode = DefaultClassicMode(),
                TSimChinaMode = DefaultTSimChinaMode()
            };
        }

        public static DirectInput DefaultDirectInput()
        {
            return new DirectInput
            {
                Type = 1,
                IsUse = false,
                Isoterms = new Isoterm[0]
            };
        }

        public static ClassicMode DefaultClassicMode()
        {
            return new ClassicMode
            {
                RegistrationType = 2,
                Segments = new[] { DefaultSegment() }
            };
        }

        public static Segment DefaultSegment()
        {
            return new Segment { Scans = new SetupScan[0] };
        }

        public static TSimMode DefaultTSimMode()
        {
            return new TSimMode { Scans = new TSimScan[0], WishScanLength = 0.5 };
        }

        public static TSimChinaMode DefaultTSimChinaMode()
        {
            return new TSimChinaMode
            {
                MinSegmentLength = 0.008,
                SimLength = 0.5,
                PolarityType = 1,
                Tik = new SetupScan[0],
                Scans = new TSimChinaScan[0],
            };
        }
        #endregion Default settings

        /// <summary>
        /// Mass bounds over all segments, with no time limit and no length converter. Type 2 scans
        /// contribute Mass as a low end and MassOrSimWidth as a high end; other scans contribute
        /// only Mass.
        /// </summary>
        public static MethodInfo GetMethodInfo(A4MSDSettings settings)
        {
            var segments = settings.GetClassicSegments(double.MaxValue, null);

            var startMass = double.PositiveInfinity;
            var endMass = double.NegativeInfinity;
            foreach (var segment in segments)
                foreach (var scan in segment.Scans)
                    foreach (var el in scan.ElementaryScans)
                        if (scan.Type == 2)
                        {
                            if (el.Mass < startMass)
                                startMass = el.Mass;
                            if (el.MassOrSimWidth > endMass)
                                endMass = el.MassOrSimWidth;
                        }
                        else
                        {
                            if (el.Mass < startMass)
                                startMass = el.Mass;
                            if (el.Mass > endMass)
                                endMass = el.Mass;
                        }

            // Min and Max put the pair in order; with no elementary scans the bounds stay infinite
            // and the result spans -infinity..+infinity.
            return new MethodInfo(Math.Min(startMass, endMass), Math.Max(startMass, endMass));
        }

        public static string CheckDeviceMethod(DeviceMethod deviceMethod, A4MSDSettings settings, MSConfig config)
        {
            // Each non-empty check message becomes one line; an empty string means that no
            // problems were found.
            var stringBuilder = new StringBuilder();
            AddToStringBuilder(stringBuilder, CheckMethodLength(deviceMethod, settings, config));
            AddToStringBuilder(stringBuilder, CheckChinaScanLength(settings, config));

            return stringBuilder.ToString();
        }

        private static string CheckChinaScanLength(A4MSDSettings settings, MSConfig config)
        {
            // Only ModeType 3 is checked; other modes give null.
            if (settings.ModeType != 3)
                return null;

            var segments = settings.GetClassicSegments(config.SessionTime, config.ScanConverter);
            foreach (var segment in segments)
            {
                // The length of each Type 1 scan, taken from ModeConverter, must equal
                // TSimChinaMode.SimLength within 1e-6; the first mismatch is returned.
                foreach (var scan in segment.Scans.Where(a => a.Type == 1))
                {
                    var scanLength = ModeConverter.GetSetupScanLength(scan, settings.IsFastScan, config.ScanConverter);
                    // A scan without a Name is labelled by the joined names of the TSimChinaMode
                    // scans it came from, which needs the scan to be a SetupScanEx.
                    if (Math.Abs(scanLength - settings.TSimChinaMode.SimLength) > 1e-6)
                        return string.Format(Resources.MSDSettingsHelper_CheckChinaScanLength, scan.Name ?? string.Join(", ", ((SetupScanEx)scan).OriginalScanIndexes.Select(i => settings.TSimChinaMode.Scans[i].Name)), segment.BeginTime, scanLength, settings.TSimChinaMode.SimLength);
                }
            }

            return null;
        }

        private static string CheckMethodLength(DeviceMethod deviceMethod, A4MSDSettings settings, MSConfig config)
        {
            var analysisTime = GetAnalysisTime(settings, config.SessionTime);
            // A method with no segments passes this check.
            var lastSegment = deviceMethod.Segments.LastOrDefault();
            if (lastSegment == null)
                return null;

            // Only the start of the last segment is compared with the analysis time.
            if (lastSegment.BeginTime > analysisTime)
                return string.Format(
                    Resources.MSDSettingsHelper_CheckMethodLength_Время_последнего_сегмента__0__больше_чем_время_анализа_хроматографа__1_,
                    lastSegment.BeginTime, config.SessionTime);

            return null;
        }

        private static void AddToStringBuilder(StringBuilder sb, string value)
        {
            // Null or empty messages add nothing, so checks that pass leave no blank lines.
            if (string.IsNullOrEmpty(value))
                return;

            sb.AppendLine(value);
        }
    }

    /// <summary>
    /// Lowest and highest mass returned by GetMethodInfo.
    /// </summary>
    public class MethodInfo
    {
        public MethodInfo(double startMass, double endMass)
        {
            StartMass = startMass;
            EndMass = endMass;
        }

        public double StartMass { get; set; }
        public double EndMass { get; set; }
    }
}
