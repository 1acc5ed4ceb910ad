/*
 * Holds the per-component results of a calibration check: regression coefficients, response ratios
 * with their K values, uncertainty records, grouped injections and the remarks raised along the
 * way. Code outside ComponentCheckGrad fills it through its lists, groups and AddRemark. It then
 * answers Concentration and HeightResponse according to the chosen function type. AddRemark files
 * each remark once into Remarks, CalcRemarks or both, and raises the critical and analytic-failure
 * flags only the first time a remark is seen. ValuePairR and Undefines carry per-point ratios and
 * uncertainty figures with their norm checks, and GroupDictionary buckets injection lists under
 * double keys matched through BaseFunction.Same.
 */
using System;
using System.Collections.Generic;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Plugins.Base;
using Rennodex.NaturalGas.Plugins.Utils;

namespace Rennodex.NaturalGas.Calculations.GOST_P_53367_2009
{
    public class ComponentCheckGrad
    {
        /// <summary>
        /// Coefficients of the log10 line used by Concentration: index 1 is the slope on log10 of
        /// the response and index 0 the intercept. Both start as NaN, and Lgk hands out this array
        /// itself, so callers fill it in place.
        /// </summary>
        readonly double[] _lgK = new double[2];
        /// <summary>
        /// Same layout as _lgK, used by HeightResponse for heights; exposed in place through LgHk.
        /// </summary>
        readonly double[] _lgHk = new double[2];

        public double[] Lgk { get { return _lgK; } }
        public double[] LgHk { get { return _lgHk; } }

        /// <summary>
        /// Mean of every K value across all entries of R, pooled rather than averaged per entry;
        /// entries holding {2, 4} and {6} give 12 / 3 = 4. With no K values the sum and count are
        /// both 0, so the double division yields NaN.
        /// </summary>
        public double Kmid
        {
            get
            {

                double sum = 0;
                int count = 0;
                foreach (var pair in R)
                {
                    foreach (var pair2 in pair.K)
                    {
                        sum += pair2.Value;
                        count++;
                    }
                }
                return sum / count;
            }
        }

        /// <summary>
        /// Same pooled mean as Kmid, taken over Rh; it is the slope HeightResponse uses for the
        /// linear-through-zero function.
        /// </summary>
        public double KmidH
        {
            get
            {
                double sum = 0;
                int count = 0;
                foreach (var pair in Rh)
                {
                    foreach (var pair2 in pair.K)
                    {
                        sum += pair2.Value;
                        count++;
                    }
                }
                return sum / count;
            }
        }

        public Dictionary<string, Undefines> UndefDic { get; private set; }
        public ControlParameter ControlParameter { get; set; }

        /// <summary>
        /// Remarks that set HaveCriticalRemarks when AddRemark first records them.
        /// </summary>
        private static readonly Gost53367GradRemarks[] CriticalGradRemarks =
        {
            Gost53367GradRemarks.UndefinesMoreThanOne,
            Gost53367GradRemarks.CountGradPointsLess3,
            Gost53367GradRemarks.UndefinesNotSet,
            Gost53367GradRemarks.CountGradLevelLess2,
            Gost53367GradRemarks.CountGradPointsInLevelLess3,
            Gost53367GradRemarks.UndefinesIsAbsurd,
            Gost53367GradRemarks.RazmahIsAboveNorm,
            Gost53367GradRemarks.AnalyticKoeffIsFail,
            Gost53367GradRemarks.SubRootValueLess0InConcentration15
        };

        /// <summary>
        /// Remarks that AddRemark stores in both Remarks and CalcRemarks instead of choosing one by
        /// enum order.
        /// </summary>
        private static readonly Gost53367GradRemarks[] DoubleRemarks =
        {
            Gost53367GradRemarks.UndefinesAboveNormal,
            Gost53367GradRemarks.ConcentrationAboveNormal,
            Gost53367GradRemarks.UndefinesMoreThanOne
        };

        public static bool IsCriticalRemark(Gost53367GradRemarks gradRemark)
        {
            foreach (var remark in CriticalGradRemarks)
            {
                if (remark == gradRemark)
                    return true;
            }
            return false;
        }

        public static bool IsDoubleRemark(Gost53367GradRemarks gradRemark)
        {
            foreach (var remark in DoubleRemarks)
                if (remark == gradRemark)
                    return true;
            return false;

        }

        /// <summary>
        /// HaveRamark and HaveCalcRemarks skip these keys; they are still stored, and since both
        /// also appear among the critical remarks they can still set HaveCriticalRemarks.
        /// </summary>
        private static readonly Gost53367GradRemarks[] IgnoreRemarks =
        {
            Gost53367GradRemarks.AnalyticKoeffIsFail,
            Gost53367GradRemarks.CountGradPointsInLevelLess3
        };

        public static bool IsIgnoreRemark(Gost53367GradRemarks gradRemarks)
        {
            foreach (var remark in IgnoreRemarks)
                if (remark == gradRemarks)
                    return true;
            return false;
        }

        public bool HaveCriticalRemarks { get; private set; }

        public bool IsAnalyticFail { get; private set; }

        /// <summary>
        /// Returns true when the remark is already a key. In that case it appends value to the
        /// stored list unless value is NaN or already listed, so each list holds distinct numbers.
        /// Returns false without touching the dictionary when the key is absent.
        /// </summary>
        private static bool AppendRemarkValue(Dictionary<Gost53367GradRemarks, List<double>> dictionary, Gost53367GradRemarks gost53367GradRemarks, double value)
        {

            if (dictionary.ContainsKey(gost53367GradRemarks))
            {
                if (double.IsNaN(value)) return true;
                var list = dictionary[gost53367GradRemarks];
                foreach (double t in list)
                    if (t == value) return true;
                list.Add(value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates the list for a new remark; a NaN value leaves the list empty, so the remark is
        /// recorded without a number. Does nothing if the key already exists.
        /// </summary>
        private static void AddRemarkValue(Dictionary<Gost53367GradRemarks, List<double>> dictionary, Gost53367GradRemarks gost53367GradRemarks, double value)
        {
            if (dictionary.ContainsKey(gost53367GradRemarks)) return;
            var list = new List<double>();
            dictionary.Add(gost53367GradRemarks, list);
            if (!double.IsNaN(value))
                list.Add(value);
        }

        /// <summary>
        /// Records a remark with an optional number (NaN for none). A repeat only adds its number
        /// to the existing lists; the first occurrence alone decides the flags and where the remark
        /// is stored.
        /// </summary>
        public void AddRemark(Gost53367GradRemarks gost53367GradRemarks, double value)
        {
            bool exists = AppendRemarkValue(Remarks, gost53367GradRemarks, value);
            // The non-short-circuit |= makes the second call run even when the first already found
            // the key, so the value reaches both dictionaries.
            exists |= AppendRemarkValue(CalcRemarks, gost53367GradRemarks, value);
            if (exists)
                return;
            HaveCriticalRemarks |= IsCriticalRemark(gost53367GradRemarks);
            // Analytic failure counts only for components that have an entry in
            // GOST_P_53367_2009.Dictionary.
            if (IsTrueComponent)
                IsAnalyticFail |= gost53367GradRemarks == Gost53367GradRemarks.AnalyticKoeffIsFail;
            if (IsDoubleRemark(gost53367GradRemarks))
            {
                AddRemarkValue(Remarks, gost53367GradRemarks, value);
                AddRemarkValue(CalcRemarks, gost53367GradRemarks, value);
                return;
            }
            // Other remarks are split by enum order: values below UndefinesMoreThanOne go to
            // Remarks, the rest to CalcRemarks.
            AddRemarkValue(gost53367GradRemarks < Gost53367GradRemarks.UndefinesMoreThanOne ? Remarks : CalcRemarks,
                gost53367GradRemarks, value);
        }

        /// <summary>
        /// True when Remarks holds any key outside IgnoreRemarks.
        /// </summary>
        public bool HaveRamark
        {
            get
            {
                foreach (var remark in Remarks)
                {
                    if (!IsIgnoreRemark(remark.Key))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Converts a response to a concentration per volume. The linear-through-zero function
        /// gives Kmid * response / volume. The other accepted function is a straight line in log10
        /// coordinates: with Lgk = {0, 2}, response 10 and volume 2 the result is 10^(2*1+0) / 2 =
        /// 50. Any other Function gives NaN.
        /// </summary>
        public double Concentration(double responce, double volume)
        {
            if (!IsTrueFunction)
                return double.NaN;
            if (Function == TypeFunction.Function_LinearThroughZero)
                return (Kmid * responce) / volume;

            return Math.Pow(10, Lgk[1] * Math.Log10(responce) + Lgk[0]) / volume;
        }

        /// <summary>
        /// Same scheme as Concentration applied to a height, using KmidH or LgHk and with no
        /// division by volume.
        /// </summary>
        public double HeightResponse(double height)
        {
            if (!IsTrueFunction)
                return double.NaN;
            if (Function == TypeFunction.Function_LinearThroughZero)
                return KmidH * height;

            return Math.Pow(10, LgHk[1] * Math.Log10(height) + LgHk[0]);
        }

        public TypeFunction Function { get; set; }

        /// <summary>
        /// Only these two function types have a formula in Concentration, HeightResponse and
        /// ConvertToFunctionFactors.
        /// </summary>
        public bool IsTrueFunction
        {
            get
            {
                return (Function == TypeFunction.Function_LinearThroughZero ||
                        Function == TypeFunction.Function_SecondOrderPolynomial);
            }
        }

        /// <summary>
        /// Counterpart of HaveRamark over CalcRemarks.
        /// </summary>
        public bool HaveCalcRemarks
        {
            get
            {
                foreach (var remark in CalcRemarks)
                {
                    if (!IsIgnoreRemark(remark.Key))
                        return true;
                }
                return false;
            }
        }

        public double Volume { get; set; }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Component, CalcGradGroup.Count);
        }

        /// <summary>
        /// Every coefficient starts at NaN, so the log-line formulas give NaN until coefficients
        /// are written. IsTrueComponent depends on whether the component name has a non-null entry
        /// in GOST_P_53367_2009.Dictionary.
        /// </summary>
        public ComponentCheckGrad(Injection.Component component)
        {
            for (int i = 0; i < _lgK.Length; i++)
                _lgK[i] = double.NaN;
            for (int i = 0; i < _lgHk.Length; i++)
                _lgHk[i] = double.NaN;
            UndefDic = new Dictionary<string, Undefines>();
            HaveCriticalRemarks = false;
            IsAnalyticFail = false;
            Component = component;
            R = new List<ValuePairR>();
            Rh = new List<ValuePairR>();
            CalcGradGroup = new GroupDictionary();
            ConcentrationGradGroup = new GroupDictionary();
            GradIsOk = true;
            Remarks = new Dictionary<Gost53367GradRemarks, List<double>>();
            CalcRemarks = new Dictionary<Gost53367GradRemarks, List<double>>();
            IsTrueComponent = !ReferenceEquals(GOST_P_53367_2009.Dictionary[component.Name], null);
        }

        public List<ValuePairR> R { get; private set; }
        public List<ValuePairR> Rh { get; private set; }
        public bool GradIsOk { get; private set; }
        public Dictionary<Gost53367GradRemarks, List<double>> Remarks { get; private set; }
        public Dictionary<Gost53367GradRemarks, List<double>> CalcRemarks { get; private set; }
        public GroupDictionary CalcGradGroup { get; private set; }
        public GroupDictionary ConcentrationGradGroup { get; private set; }
        public Injection.Component Component { get; private set; }
        public bool IsTrueComponent { get; private set; }

        /// <summary>
        /// Returns {intercept, slope}. It gives the Lgk pair for the log-line function, {0, Kmid}
        /// for linear-through-zero, and {NaN, NaN} for any other type.
        /// </summary>
        public double[] ConvertToFunctionFactors()
        {
            double[] lk = { double.NaN, double.NaN };
            switch (Function)
            {
                case TypeFunction.Function_SecondOrderPolynomial:
                    {
                        lk[1] = Lgk[1];
                        lk[0] = Lgk[0];
                        break;
                    }
                case TypeFunction.Function_LinearThroughZero:
                    {
                        lk[1] = Kmid;
                        lk[0] = 0;
                        break;
                    }
            }
            return lk;
        }
    }

    /// <summary>
    /// One ratio point: Rkj checked against RKj, a Mid value, and string-keyed K values that Kmid
    /// and KmidH pool. All numbers start as NaN.
    /// </summary>
    public class ValuePairR
    {
        /// <summary>
        /// False while either value is NaN. Otherwise both are passed through Helper.RoundMd with 2
        /// first, so only values that still differ after that rounding count as above norm.
        /// </summary>
        public bool IsAboveNorm
        {
            get
            {
                if (double.IsNaN(RKj) || double.IsNaN(Rkj)) return false;
                return (Helper.RoundMd(Rkj, 2) > Helper.RoundMd(RKj, 2));
            }
        }

        public double Rkj { get; set; }
        public double RKj { get; set; }
        public double Mid { get; set; }
        public Dictionary<string, double> K { get; private set; }

        public ValuePairR()
        {
            Rkj = RKj = Mid = double.NaN;
            K = new Dictionary<string, double>();
        }

        public override string ToString()
        {
            return string.Format("Rkj={0} R_kj={1}", Rkj, RKj);
        }
    }

    /// <summary>
    /// Uncertainty figures kept per key in UndefDic; all four start as NaN.
    /// </summary>
    public class Undefines
    {
        public double Uo { get; set; }

        public double Uog { get; set; }

        public double Uabs { get; set; }

        public double Umax { get; set; }

        /// <summary>
        /// Uo² − 1.7·Uog²; Uo = 2 and Uog = 1 give 4 − 1.7 = 2.3. A negative result has no real
        /// square root.
        /// </summary>
        public double SubRootValue { get { return Uo * Uo - 1.7 * Uog * Uog; } }

        public Undefines()
        {
            Uog = Umax = Uabs = Uo = double.NaN;
        }

        /// <summary>
        /// False when Umax is NaN; otherwise compares Uog with Umax after both pass through
        /// Helper.RoundMd with 2.
        /// </summary>
        public bool IsUndefinesAboveNormal
        {
            get
            {
                if (double.IsNaN(Umax))
                    return false;
                return (Helper.RoundMd(Uog, 2) > Helper.RoundMd(Umax, 2));
            }
        }
    }

    /// <summary>
    /// Keeps injection lists under double keys matched with a tolerance instead of exact equality.
    /// </summary>
    public class GroupDictionary : Dictionary<double, InjectionList>
    {
        /// <summary>
        /// Returns the list of the first key that BaseFunction.Same accepts for val with argument
        /// 8. base[key] avoids recursing into this class's indexer. When no key matches, a new
        /// empty list is added under val, so merely reading the indexer can grow the dictionary.
        /// </summary>
        private InjectionList Find(double val)
        {
            foreach (double key in Keys)
            {
                if (BaseFunction.Same(key, val, 8))
                    return base[key];
            }
            var list = new InjectionList();
            Add(val, list);
            return list;
        }

        /// <summary>
        /// Hides the base indexer with a read-only one that always goes through Find; lists are
        /// filled by adding to the returned InjectionList.
        /// </summary>
        public InjectionList this[double key] { get { return Find(key); } }

        /// <summary>
        /// Lists up to five keys with their list sizes: the counter starts at 4 and the loop stops
        /// after the key that finds it at 0.
        /// </summary>
        public override string ToString()
        {
            int count = 4;
            var stringBuilder = new System.Text.StringBuilder();
            foreach (double key in Keys)
            {
                stringBuilder.Append(string.Format("{0} ({1})", key, this[key].Count));
                if (count == 0)
                {
                    break;
                }
                count--;
            }
            if (Keys.Count > count)
                stringBuilder.Append("...");
            return stringBuilder.ToString();
        }
    }
}
