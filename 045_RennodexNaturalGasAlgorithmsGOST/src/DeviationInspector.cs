//=====================================================================================================================

using System;
using System.Collections.Generic;

//=====================================================================================================================

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
    /// <summary>
    /// Holds a fixed table of five concentration bands, each with allowed percent deviation limits,
    /// and answers range questions from it. IsConform and the Inverse methods use the first band
    /// whose closed range contains the value. ConcentrationMinimum and ConcentrationMaximum instead
    /// collect every band whose widened range contains the value, then divide by the extreme
    /// multipliers to get a range of reference values. The static constructor builds the table
    /// once, in ascending order.
    /// </summary>
    public static class DeviationInspector
    {
        public class Rule
        {
            public readonly Double ConcentrationMinimum;
            public readonly Double ConcentrationMaximum;

            public readonly Double DeviationMinimum;
            public readonly Double DeviationMaximum;


            //=======================================================================================

            public override String ToString()
            { return String.Format("{0} - {1} ({2}-{3})",
                ConcentrationMinimum, ConcentrationMaximum, DeviationMinimum, DeviationMaximum); }

            /// <summary>
            /// Converts percent limits into factors. For the 1–10 band (−10, +10), MultMax is 1.10
            /// and MultMin is 0.90.
            /// </summary>
            public Double MultMax
            {
                get { return 1.0 + DeviationMaximum / 100.0; }
            }
            public Double MultMin
            {
                get { return 1.0 + DeviationMinimum / 100.0; }
            }

            /// <summary>
            /// Capped at 100 percent. For the 50–100 band, 100 × 1.03 = 103 becomes 100.
            /// </summary>
            public Double MaxConcentration
            {
                get
                {
                    Double e = ConcentrationMaximum * MultMax;
                    return e > 100 ? 100 : e;
                }
            }
            public Double MinConcentration
            {
                get { return ConcentrationMinimum * MultMin; }
            }

            //=======================================================================================

            public bool In(double concentration)
            {
                // Half-open widened range. For 9.5, the 1–10 band (0.9 to 11) and the 10–50 band
                // (9.5 to 52.5) both match.
                return MinConcentration <= concentration && concentration < MaxConcentration;
            }
            
            //=======================================================================================

            public Rule(Double cmin, Double cmax, Double dmin, Double dmax)
            {
                ConcentrationMinimum = cmin;
                ConcentrationMaximum = cmax;
                DeviationMinimum = dmin;
                DeviationMaximum = dmax;
            }
        }

        private static List<Rule> m_rules;
        
        //=======================================================================================

        public static Rule FindRule(Double concentration)
        {
            // Neighbouring bands share their boundaries, and the first match wins, so 1.0 falls in
            // the 0.1–1 band (±50). Values below 0.001 or above 100, and NaN, find no rule.
            return m_rules.Find(r => r.ConcentrationMinimum <= concentration && concentration <= r.ConcentrationMaximum);
        }
        
        public static IList<Rule> FindRuleEx(double concentration)
        {
            return m_rules.FindAll(r => r.In(concentration));
        }

        public static double GetMinConcentration(IList<Rule> rules, double concentration)
        {
            double min, max;
            GetExtrMult(rules, out min, out max);
            // Dividing by the larger multiplier gives the lowest reference value. For 5.0 with
            // only the 1–10 band: 5 / 1.1 ≈ 4.545.
            return concentration / max;
        }
        public static double GetMaxConcentration(IList<Rule> rules, double concentration)
        {
            double min, max;
            GetExtrMult(rules, out min, out max);
            // For 5.0 with only the 1–10 band: 5 / 0.9 ≈ 5.556.
            return concentration / min;
        }
        /// <summary>
        /// With several rules, MultMax is taken from the first rule and MultMin from the last, in
        /// table order. For 9.5: max 1.10 and min 0.95, giving a range from 9.5 / 1.10 ≈ 8.636 to
        /// 9.5 / 0.95 = 10.0.
        /// </summary>
        public static void GetExtrMult(IList<Rule> rules, out double min, out double max)
        {
            // No rules leaves both values NaN, so the derived bounds are NaN too.
            min = max = Double.NaN;
            if (ReferenceEquals(rules, null)) return;
            if (rules.Count == 0) return;
            if (rules.Count == 1) { min = rules[0].MultMin; max = rules[0].MultMax; return; }
            Rule rmax = rules[0];
            Rule rmin = rules[rules.Count - 1];
            min = rmin.MultMin;
            max = rmax.MultMax;
        }
        //=======================================================================================

        /// <summary>
        /// Проверить попадание контрольного значения в интервал допустимых значений к рассчитанному значению
        /// </summary>
        /// <param name="concentration">Рассчитанное значение</param>
        /// <param name="controlConcentration">Контрольное значение</param>
        /// <returns>Истина, если контрольное значение находится в допустимом интервале</returns>
        public static Boolean IsConform(Double concentration, Double controlConcentration)
        {
            Rule rule = FindRule(concentration);
            if (rule != null)
            {
                // This is reached only after a rule has been found; a NaN concentration finds no
                // rule and returns true below.
                if (Double.IsNaN(controlConcentration) || Double.IsNaN(concentration))
                    return true;
                // Relative deviation of the control value, in percent of the calculated value.
                // Calculated 5.0 and control 5.4 give +8%, which is within ±10, so the result is
                // true.
                Double delta = (controlConcentration - concentration) / concentration * 100;
                return rule.DeviationMinimum <= delta && delta <= rule.DeviationMaximum;
            }
            else { return true; }
        }

        public static Double ConcentrationMinimum(Double concentration)
        {
            return GetMinConcentration(FindRuleEx(concentration), concentration);
        }

        public static Double ConcentrationMaximum(Double concentration)
        {
            return GetMaxConcentration(FindRuleEx(concentration), concentration);
        }
        public static Double ConcentrationMinimumInverse(Double concentration)
        {
            Rule rule = FindRule(concentration);
            // Multiplies instead of dividing: 5.0 gives 4.5. A value outside every band is
            // returned unchanged.
            return rule != null ? concentration * (1.0 + rule.DeviationMinimum / 100.0) : concentration;
        }

        public static Double ConcentrationMaximumInverse(Double concentration)
        {
            Rule rule = FindRule(concentration);
            if (rule == null) return concentration;
            // 5.0 in the 1–10 band gives 5.5.
            Double result = concentration * (1.0 + rule.DeviationMaximum / 100.0);
            return result > 100.0 ? 100.0 : result;
        }

        //=======================================================================================

        static DeviationInspector()
        {
            m_rules = new List<Rule>();

            // The bands must stay in ascending order, because FindRule depends on it to pick the
            // first match and GetExtrMult to take the extremes.
            m_rules.Add(new Rule(0.001, 0.1, -50, 100));
            m_rules.Add(new Rule(0.1, 1, -50, 50));
            m_rules.Add(new Rule(1, 10, -10, 10));
            m_rules.Add(new Rule(10, 50, -5, 5));
            m_rules.Add(new Rule(50, 100, -3, 3));
        }
    }
}

//=====================================================================================================================
