/*
 * Accumulates the measurements of one gas component across several injections and derives its
 * concentration spread, uncertainty and noise-based detection limit. The constructor takes the
 * first grad and a reference injection, ZeroChrom, and looks the component up in the
 * GOST_P_53367_2009 table. Each AddChrom call converts the component's response in one injection
 * to a concentration. It then refreshes Cmax, Cmin, Cmid, Urel and Uabs and adds that injection's
 * noise-derived contribution to a running limit sum. Properties such as Rc, Rlim, IsRcNorm and
 * IsLimitAboveNorm are computed on each read from these stored values. Remarks and LimitRemarks
 * collect flags without duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Plugins.Base;
using Rennodex.NaturalGas.Plugins.Utils;
#pragma warning disable 1591 // disable not documented warnings

namespace Rennodex.NaturalGas.Calculations.GOST_P_53367_2009
{
    public class ComponentCheck
    {
        /// <summary>
        /// The six remark kinds that make HaveCriticalRemarks true when any of them is a key in
        /// Remarks.
        /// </summary>
        private static readonly ComponentCheckRemark[] CriticalCheckRemarks =
        {
            ComponentCheckRemark.CountMeasureLess6,
            ComponentCheckRemark.DefinesMoreThanOneUndefines,
            ComponentCheckRemark.UndefinesIsAboveNorm,
            ComponentCheckRemark.UndefinesIsNotSet,
            ComponentCheckRemark.RazmahIsAboveNorm,
            ComponentCheckRemark.ControlParameterIsDifferent
        };

        /// <summary>
        /// Running sum of per-injection detection-limit contributions; Limit divides it by
        /// CountChrom. Once set to NaN it stays NaN, since NaN plus any value is NaN.
        /// </summary>
        private double _limitAccum;

        public List<LimitRemark> LimitRemarks { get; private set; }

        /// <summary>
        /// Skips a remark already present (compared with ==), so each limiting factor appears once.
        /// </summary>
        private void AddLimitRemark(LimitRemark remark)
        {
            foreach (var limitRemark in LimitRemarks)
                if (limitRemark == remark)
                    return;

            LimitRemarks.Add(remark);
        }

        public ControlParameter ControlParameter { get; set; }

        /// <summary>
        /// True as soon as any key exists, even one whose value list is empty.
        /// </summary>
        public bool HaveRemark => Remarks.Count > 0;

        /// <summary>
        /// Scans every key in Remarks against the critical set; a single match is enough.
        /// </summary>
        public bool HaveCriticalRemarks
        {
            get
            {
                foreach (var remark in Remarks)
                    foreach (var checkRemark in CriticalCheckRemarks)
                        if (checkRemark == remark.Key)
                            return true;

                return false;
            }
        }

        /// <summary>
        /// Maps each remark kind to its detail values; AddRemark keeps at most one entry per kind.
        /// </summary>
        public Dictionary<ComponentCheckRemark, List<object>> Remarks { get; private set; }

        public Dictionary<double, ValuePairR> DicRightControl { get; private set; }

        public GroupDictionary ConcentrationGroup { get; private set; }

        public Injection ZeroChrom { get; private set; }

        /// <summary>
        /// Counts only injections that reached DicCalcValues, i.e. those whose component was found
        /// in the GOST_P_53367_2009 table; Rc and Limit depend on it.
        /// </summary>
        public int CountChrom { get; private set; }

        private global::Rennodex.IO.ProjectAccess.Injection.Component Component { get; set; }

        /// <summary>
        /// Empty string when no component is attached.
        /// </summary>
        public string Name
        {
            get
            {
                if (!ReferenceEquals(Component, null))
                    return Component.Name;

                return String.Empty;
            }
        }

        private string ComponentId
        {
            get
            {
                if (!ReferenceEquals(Component, null))
                    return Component.Id;

                return String.Empty;
            }
        }

        public bool IsMerkaptan { get; private set; }

        public List<ComponentCheckGrad> ComponentCheckGrad { get; private set; }

        /// <summary>
        /// Возвращает список мешающих с указанным признаком.
        /// </summary>
        /// <param name="remark"></param>
        /// <returns></returns>
        public List<object> GetRemark(ComponentCheckRemark remark)
        {
            // Linear scan over the keys; returns null, not an empty list, when the remark kind is
            // absent.
            foreach (var kvp in Remarks)
                if (kvp.Key == remark)
                    return kvp.Value;

            return null;
        }

        /// <summary>
        /// Добавляет мешающий с указанным признаком, если такого ещё нет.
        /// </summary>
        /// <param name="remark">Признак, что есть помеха у ГВП компонента.</param>
        /// <param name="remarkValue">Уточнение,какое конкретно помеха.</param>
        public void AddRemark(ComponentCheckRemark remark, object remarkValue)
        {
            List<object> remarkValues = GetRemark(remark);

            // A new remark kind is registered with an empty list even when remarkValue is null,
            // which already makes HaveRemark true.
            if (ReferenceEquals(remarkValues, null))
            {
                remarkValues = new List<object>();
                Remarks.Add(remark, remarkValues);
            }

            // Duplicates are detected by comparing ToString() text, so two distinct objects with
            // the same text count as one.
            if (!ReferenceEquals(remarkValue, null))
            {
                foreach (object value in remarkValues)
                    if (value.ToString() == remarkValue.ToString())
                        return;

                remarkValues.Add(remarkValue);
            }
        }

        /// <summary>
        /// Keyed by injection; Dictionary.Add throws if the same injection is passed to AddChrom
        /// twice after reaching this point.
        /// </summary>
        private readonly Dictionary<Injection, CalcValues> _dicCalcValues =
            new Dictionary<Injection, CalcValues>();

        public ComponentCheck(ComponentCheckGrad componentCheckGrad, Injection zeroChrom)
        {
            _limitAccum = 0;
            CountChrom = 0;
            // Fixed detection-limit threshold compared against Limit in IsLimitAboveNorm.
            LimitNorm = 0.3;

            Component = componentCheckGrad.Component;
            // Добавляем	 в список итоговых ГВП компонента все проверенные ГВП, пригодные к использованию, 
            // приписанные к компоненту.
            ComponentCheckGrad = new List<ComponentCheckGrad> {componentCheckGrad};

            ConcentrationGroup = new GroupDictionary();

            Remarks = new Dictionary<ComponentCheckRemark, List<object>>();

            // Лимитирующие факторы порога обнаружения компонента.
            LimitRemarks = new List<LimitRemark>();

            DicRightControl = new Dictionary<double, ValuePairR>();

            // The table lookup result is checked for null below, which is how a component unknown
            // to the standard is handled.
            GOST_P53367Component gostComponent = GOST_P_53367_2009.Dictionary[Name];

            // When the component is not in the standard's table, the constructor returns after
            // Remarks, LimitRemarks and the other collections are created, leaving IsMerkaptan,
            // Cdef and ZeroChrom unset.
            if (ReferenceEquals(gostComponent, null))
                return;

            IsMerkaptan = gostComponent.IsMerkaptan;

            // Reference concentration used by Dc and IsConcentrationTry.
            Cdef = Component.ConcentrationPredefined;
            ZeroChrom = zeroChrom;
        }

        /// <summary>
        /// Arithmetic mean of all stored concentrations; it is called only right after an entry is
        /// added, so count is at least one.
        /// </summary>
        private double GetMidleConcentration()
        {
            int count = 0;
            double tempCmid = 0.0;

            foreach (var calcit in DicCalcValues)
            {
                tempCmid += calcit.Value.Concentration;
                count++;
            }

            return tempCmid / count;
        }

        /// <summary>
        /// Matches by reference, not by name, so a component object taken from another injection
        /// finds a grad only if that grad holds the very same object.
        /// </summary>
        public ComponentCheckGrad FindCheckGrad(Injection.Component component)
        {
            if (ReferenceEquals(component, null))
                return null;

            foreach (var componentCheckGrad in ComponentCheckGrad)
                if (ReferenceEquals(componentCheckGrad.Component, component))
                    return componentCheckGrad;

            return null;
        }

        /// <summary>
        /// Processing order matters: the concentration statistics are updated first, and only then
        /// is the detection-limit contribution added, which needs ZeroChrom and a matching channel.
        /// </summary>
        public void AddChrom(Injection injection)
        {
            if (ReferenceEquals(injection, null))
                return;

            // The component is located in the injection by name; missing component or NaN
            // predefined concentration leaves all state unchanged.
            Injection.Component componentChrom = injection.Components.Find(Component.Name);
            if (ReferenceEquals(componentChrom, null))
                return;

            if (double.IsNaN(componentChrom.ConcentrationPredefined))
                return;

            // Groups the injection under its predefined concentration value.
            ConcentrationGroup[componentChrom.ConcentrationPredefined].Add(injection);
            ComponentCheckGrad grad = FindCheckGrad(componentChrom);
            if (ReferenceEquals(grad, null))
                return;

            // Concentration from the grad's dependency of response and injection volume; a NaN
            // result falls back to the injection's own concentration.
            double db = grad.Concentration(componentChrom.Response, injection.Volume);
            if (double.IsNaN(db))
                // Если зависимость невалидна, берём значение концентрации, приведённое в соответствии с (3.3.5.3),
                // в паспорте соответствующего канала.
                db = componentChrom.Concentration;

            // The first stored value seeds both extremes; later values widen them.
            if (DicCalcValues.Count == 0)
            {
                Cmax = db;
                Cmin = db;
            }
            else
            {
                if (db > Cmax)
                    Cmax = db;
                if (db < Cmin)
                    Cmin = db;
            }

            GOST_P53367Component gostComponent = GOST_P_53367_2009.Dictionary[componentChrom.Name];
            if (ReferenceEquals(gostComponent, null))
                return;

            CountChrom++;
            // Example: db = 10 with MolarMass 64.14 gives SConcentration 10 × 32.07 / 64.14 = 5.
            CalcValues calcit = new CalcValues
            {
                Concentration = db,
                SConcentration = db*32.07/gostComponent.MolarMass,
                SUndefines = gostComponent.Undefines(db)
            };
            DicCalcValues.Add(injection, calcit);

            Cmid = GetMidleConcentration();
            // The aggregate figures are recomputed from the new mean on every call, not updated
            // incrementally.
            SConcentration = Cmid*32.07/gostComponent.MolarMass;
            Urel = gostComponent.Undefines(Cmid);
            // Urel is a percentage; with Urel 5 and Cmid 20, Uabs = 5 × 20 / 100 = 1.
            Uabs = (Urel*Cmid)/100;

            if (!grad.IsTrueFunction)
                AddLimitRemark(LimitRemark.NotTrueFucntion);

            // Without a reference injection or a channel on the component's sensor, the limit
            // cannot be computed; NaN marks it so Limit yields NaN and IsLimitAboveNorm returns
            // false.
            if (ReferenceEquals(ZeroChrom, null))
            {
                AddLimitRemark(LimitRemark.HaveNoDataToCalc);
                _limitAccum = double.NaN;
                return;
            }

            Channel zeroChannel =
                ZeroChrom.Channels.Find(
                    a => a.SensorId == Component.SensorId);

            if (ReferenceEquals(zeroChannel, null))
            {
                AddLimitRemark(LimitRemark.HaveNoDataToCalc);
                _limitAccum = double.NaN;
                return;
            }

            if (_limitAccum < 0)
                return;

            // Noise is measured on the reference injection only between the component's begin and
            // end times, converted to sample indices of that channel.
            double maxUnsignal = CalcChannel(zeroChannel, zeroChannel.TimeToIndex(Component.BeginTime),
                zeroChannel.TimeToIndex(Component.EndTime));
            // The per-injection contribution added next is the grad's height response for twice
            // the noise, divided by the injection volume.
            if (double.IsNaN(maxUnsignal))
                AddLimitRemark(LimitRemark.HaveNoDataToCalc);

            // Для учёта ложных пиков (шумов) значение максимального сигнала шума канала
            // умножается на 2, так как используется максимальный выступ шума (двухсторонний диапазон).
            _limitAccum += grad.HeightResponse(maxUnsignal*2)/injection.Volume;
        }

        /// <summary>
        /// Фильтр медианного сглаживания.
        /// </summary>
        /// <param name="samples">Массив данных, значения которого преобразуются фильтром.</param>
        /// <param name="halfWidth">Половина ширины окна фильтра. Фильтр считает медиану на интервале от samples[i - halfWidth] по samples[i + halfWidth] включительно; поэтому выбор halfWidth = 1 ведет к условному желанию считать медиану для каждого трехточечного окна в samples.</param>
        internal static void Median(IList<double> samples, int halfWidth)
        {
            // Non-positive halfWidth, empty input, or fewer samples than one window leave samples
            // unchanged.
            if (halfWidth <= 0 || samples.Count <= 0)
                return;

            // Only indices halfWidth through Count − halfWidth − 1 are replaced; the edge samples
            // keep their raw values. Example: [1, 9, 2, 3] with halfWidth 1 becomes [1, 2, 3, 3].
            int width = 2 * halfWidth + 1;
            if (samples.Count < width)
                return;

            double[] window = new double[width];
            // The buffer starts with the first width samples. The first loop pass uses it as is,
            // so that pass sees samples[0..width-1].
            double[] buffer = Take(samples, width);

            for (int i = 0; i <= samples.Count - width; i++)
            {
                // From the second pass on, the buffer is shifted one step left and the next raw
                // sample is appended. The window is read from the buffer, never from samples,
                // because samples is overwritten in place as the loop runs. Reading from it
                // directly would mix smoothed values into later medians.
                if (i > 0)
                {
                    Array.Copy(buffer, 1, buffer, 0, width - 1);
                    buffer[width - 1] = samples[i + width - 1];
                }
                Array.Copy(buffer, window, width);
                Array.Sort(window);
                samples[i + halfWidth] = window[halfWidth];
            }
        }

        /// <summary>
        /// Copies the first count items; count must not exceed source.Count.
        /// </summary>
        internal static double[] Take(IList<double> source, int count)
        {
            double[] result = new double[count];
            for (int i = 0; i < count; i++) result[i] = source[i];
            return result;
        }

        /// <summary>
        /// Case-insensitive prefix test against four channel-name prefixes, two in Cyrillic and two
        /// in Latin letters.
        /// </summary>
        private static bool IsDtp(string name)
        {
            string uppName = name.ToUpper();
            return uppName.StartsWith("ДТП") || uppName.StartsWith("ДТХ") || uppName.StartsWith("DTP") ||
                   uppName.StartsWith("DTX");
        }

        /// <summary>
        /// Returns NaN for a start index below zero or an end past the channel; otherwise the
        /// half-open range [beginInterval, endInterval) is copied, so 100 to 160 yields 60 points.
        /// </summary>
        public static double CalcChannel(Channel channel, int beginInterval, int endInterval)
        {
            if (beginInterval < 0)
                return double.NaN;

            if (endInterval > channel.Count)
                return double.NaN;

            double[] data = new double[endInterval - beginInterval];
            Array.Copy(channel.ToArray(), beginInterval, data, 0, endInterval - beginInterval);

            // Медианный фильтр сглаживания данных.
            Median(data, 1);

            // Для ДТП есть множитель 1000, поэтому нужно его проверить.
            bool isDtp = IsDtp(channel.Name);

            return CalcChannelNoise(channel, data, isDtp);
        }

        /// <summary>
        /// Slides a window one point at a time across the smoothed data and returns the largest
        /// peak-to-peak residual found in any window.
        /// </summary>
        private static double CalcChannelNoise(Channel channel, double[] data, bool isDtp = false)
        {
            // Окно усреднения, количество точек вычисляется по частоте
            int bw = (int) Math.Round(10 * channel.Frequency, MidpointRounding.AwayFromZero);

            double maxUnsignal = 0; // максимальный выступ шума на весь хром
            List<double> noiseList = new List<double>();
            const int offset = 1; // через сколько точек окна будет находиться 
            // следующее (циклически по всем данным)

            if (bw > data.Length)
                bw = data.Length;
            // After clipping bw to the data length, the loop below always runs at least once, so
            // noiseList is never empty.
            double[] dt1 = new double[bw];
            for (int i = 0; i <= data.Length - bw; i += offset)
            {
                // CalcWindowNoise rewrites dt1 in place; this is harmless because each pass copies
                // fresh data into it.
                Array.Copy(data, i, dt1, 0, bw);
                noiseList.Add(CalcWindowNoise(dt1, isDtp));
            }

            maxUnsignal = GetMax(noiseList);
            return maxUnsignal;
        }

        private static double GetMax(IEnumerable<double> source)
        {
            double min, max;
            GetMinMax(source, out min, out max);
            return max;
        }

        /// <summary>
        /// For a null or empty source the sentinels remain: min is double.MaxValue, max is
        /// double.MinValue.
        /// </summary>
        private static void GetMinMax(IEnumerable<double> source, out double min, out double max)
        {
            min = double.MaxValue;
            max = double.MinValue;

            if (ReferenceEquals(source, null))
                return;

            foreach (double dt in source)
            {
                double v = dt;
                if (v > max) max = v;
                if (v < min) min = v;
            }
        }

        /// <summary>
        /// Fits a straight line to the window with BaseFunction.CalcLinear and subtracts K·i + B
        /// from each point, so a slow baseline drift does not count as noise.
        /// </summary>
        private static double CalcWindowNoise(IList<double> windowData, bool isDtp = false)
        {
            PointD lin = BaseFunction.CalcLinear(windowData);

            for (int i = 0; i < windowData.Count; i++)
                windowData[i] = windowData[i] - (lin.K*i + lin.B);

            double min, max;
            GetMinMax(windowData, out min, out max);

            // Размах сигнала.
            double res = max - min;

            if (isDtp)
                res /= 1000;

            return res;
        }

        public double SConcentration { get; private set; }

        public double Cdef { get; private set; }

        /// <summary>
        /// Absolute distance between the measured mean and the reference concentration.
        /// </summary>
        public double Dc => Math.Abs(Cmid - Cdef);

        public double Cmax { get; private set; }

        public double Cmin { get; private set; }

        public double Cmid { get; private set; }

        public double Uabs { get; private set; }

        public double Urel { get; private set; }

        /// <summary>
        /// Relative range in percent, defined only from two injections on: Cmax 11, Cmin 9, Cmid 10
        /// give 20.
        /// </summary>
        public double Rc
        {
            get
            {
                if (CountChrom >= 2)
                    return (Cmax - Cmin)/Cmid*100;
                return double.NaN;
            }
        }

        /// <summary>
        /// Allowed range by mean concentration: 14 for 1–20, 10 above 20 up to 50, NaN outside.
        /// </summary>
        public double Rlim
        {
            get
            {
                if (Cmid >= 1 && Cmid <= 20)
                    return 14;
                if (Cmid > 20 && Cmid <= 50)
                    return 10;
                return double.NaN;
            }
        }


        /// <summary>
        /// A NaN range or limit counts as within norm; with Rc 20 and Rlim 14 the result is false.
        /// </summary>
        public bool IsRcNorm
        {
            get
            {
                if (double.IsNaN(Rc) || double.IsNaN(Rlim))
                    return true;

                return Rc <= Rlim;
            }
        }

        /// <summary>
        /// Passes when Dc is NaN or the deviation stays within the absolute uncertainty.
        /// </summary>
        public bool IsConcentrationTry
        {
            get
            {
                return double.IsNaN(Dc) || (Dc <= Uabs);
            }
        }

        /// <summary>
        /// True for a mean outside the 1–50 interval in which Rlim is defined.
        /// </summary>
        public bool IsConcentrationAboveNorm
        {
            get { return Cmid < 1 || Cmid > 50; }
        }

        /// <summary>
        /// Mean contribution per counted injection; with CountChrom zero this is 0/0, i.e. NaN.
        /// </summary>
        public double Limit => _limitAccum/CountChrom;

        public double LimitNorm { get; private set; }

        /// <summary>
        /// Признак, что у ГВП компонента превышен порог обнаружения.
        /// </summary>
        public bool IsLimitAboveNorm
        {
            // NaN limit is treated as not exceeded; otherwise both values are compared after
            // Helper.RoundMd with argument 1.
            get
            {
                if (double.IsNaN(Limit) || double.IsNaN(LimitNorm))
                    return false;

                return Helper.RoundMd(Limit, 1) > Helper.RoundMd(LimitNorm, 1);
            }
        }

        public object PeaksNear { get; set; }

        /// <summary>
        /// False when no component is attached.
        /// </summary>
        public bool IsUndetected
            =>
                !ReferenceEquals(Component, null) &&
                Component.Detection == IdentityMethod.Undetected;

        public Dictionary<Injection, CalcValues> DicCalcValues
        {
            get { return _dicCalcValues; }
        }

        /// <summary>
        /// Shows the component name, or an empty string without a component.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
