using System;
using System.Collections.Generic;
using Rennodex.IO.ProjectAccess;
using System.Globalization;
using Rennodex.Auxiliary.Mathematic;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;

namespace Rennodex.NaturalGas.Plugins.Utils
{
    /// <summary>
    /// Rounding and formatting of the calculations' reports.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Halves away from zero.
        /// </summary>
        public static double Round(double value, int decimals)
        {
            return double.IsNaN(value) ? value : AuxMath.Round(value, decimals);
        }

        /// <summary>
        /// Rounded to digits significant digits.
        /// </summary>
        public static double RoundMd(this double value, int digits)
        {
            int decimals;
            return RoundMd(value, digits, out decimals);
        }

        /// <summary>
        /// Rounded to digits significant digits; decimals is the number of decimals that gives.
        /// </summary>
        public static double RoundMd(this double value, int digits, out int decimals)
        {
            decimals = AuxMath.SDRoundLen(value, digits);
            return Round(value, decimals);
        }

        /// <summary>
        /// An uncertainty rounded to two significant digits when its first digit is 1 or 2, to one
        /// otherwise; decimals is the number of decimals that gives.
        /// </summary>
        public static double Round12(double value, ref int decimals)
        {
            if (double.IsNaN(value) || value == 0) return value;
            double first = Math.Abs(value) / Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(value))));
            return RoundMd(value, first < 3 ? 2 : 1, out decimals);
        }

        public static string DoubleToString(this double value, int decimals)
        {
            return double.IsNaN(value) ? "-" : value.ToString("F" + Math.Max(decimals, 0), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// "whole.fraction" as a number, e.g. analysis 3 and probe 1 give 3.1.
        /// </summary>
        public static double MakeDouble(int whole, int fraction)
        {
            return double.Parse(whole + "." + fraction, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value clamped to [min, max].
        /// </summary>
        public static double MakeInRange(this double value, double max, double min)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        /// <summary>
        /// "Да" or "Нет".
        /// </summary>
        public static string ConvertToString(this bool value)
        {
            return value ? "Да" : "Нет";
        }

        /// <summary>
        /// The temperature in °C.
        /// </summary>
        public static string ConvertToString(this TemperatureToken token)
        {
            return Reference.TemperatureTokenToValue(token).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Equal within 1E-8.
        /// </summary>
        public static bool IsEqual(double a, double b)
        {
            return Math.Abs(a - b) < 1E-8;
        }

        /// <summary>
        /// Equal within 1E-8, or both NaN.
        /// </summary>
        public static bool Same(double a, double b)
        {
            return (double.IsNaN(a) && double.IsNaN(b)) || IsEqual(a, b);
        }

        /// <summary>
        /// The injections of all the component was graduated on, in their order there.
        /// </summary>
        public static InjectionList GetGradChroms(Injection.Component component, InjectionList all)
        {
            return all.Select(i => Array.IndexOf(component.Graduation, i.Identifier) >= 0);
        }

        /// <summary>
        /// The injections of all any component of the injection was graduated on.
        /// </summary>
        public static InjectionList GetGradChroms(Injection injection, InjectionList all)
        {
            return all.Select(i => injection.Components.Exists(c => Array.IndexOf(c.Graduation, i.Identifier) >= 0));
        }

        /// <summary>
        /// Every checked injection rests on the same graduation injections.
        /// </summary>
        public static bool IsSameGrad(InjectionList check, InjectionList all)
        {
            InjectionList first = null;
            foreach (Injection injection in check)
            {
                InjectionList grad = GetGradChroms(injection, all);
                if (first == null) first = grad;
                else if (grad.Count != first.Count || !grad.TrueForAll(first.Contains)) return false;
            }
            return true;
        }

        /// <summary>
        /// Components of one group become one, named after the group, holding their summed
        /// concentration (the first of them stands for it); ungrouped ones stay as they are.
        /// </summary>
        public static List<T> GroupComponents<T>(List<T> components) where T : Injection.IComponent
        {
            var result = new List<T>();
            var groups = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
            foreach (T component in components)
            {
                if (string.IsNullOrEmpty(component.Group))
                {
                    result.Add(component);
                    continue;
                }
                T first;
                if (groups.TryGetValue(component.Group, out first))
                {
                    first.Concentration += component.Concentration;
                    continue;
                }
                groups.Add(component.Group, component);
                component.Name = component.Group;
                result.Add(component);
            }
            return result;
        }
    }
}
