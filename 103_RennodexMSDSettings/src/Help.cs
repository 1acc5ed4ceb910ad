/*
 * Numeric helpers: a recursive golden-section search for an extremum, and a quadratic solver that
 * GetTime calls with coefficients built from its four inputs.
 */
using System;

namespace Rennodex.MSD.Settings {
    public static class Help {
        public const double FI = 1.618;

        /// <summary>
        /// Narrows [a, b] toward the minimum, or the maximum when max is set, until it is narrower
        /// than eps (which must be positive), then returns the midpoint; for a=0, b=1 the probes
        /// are about 0.382 and 0.618.
        /// </summary>
        public static double GoldenRatio(Func<double, double> func, double a, double b, double eps, bool max = false) {
            if (Math.Abs(a - b) < eps) return (a + b) / 2;
            double c = b - (b - a) / FI;
            double d = a + (b - a) / FI;
            double g = func.Invoke(c);
            double h = func.Invoke(d);
            if(max && g <= h || !max && g >= h) {
                a = c;
            } else {
                b = d;
            }
            return GoldenRatio(func, a, b, eps, max);
        }

        public static double GetTime(double Ay, double g, double Vy, double S) => CalcEquation(Ay * (Ay + g), 2 * g * Vy, -(2 * g * S - Vy * Vy));

        /// <summary>
        /// Returns the root (-b + √D) / 2a, or NaN when D is negative.
        /// </summary>
        public static double CalcEquation(double a, double b, double c) {
            double D = b * b - 4 * a * c;
            if (D < 0) return double.NaN;
            return (-b + Math.Sqrt(D)) / (2 * a);
        }
    }
}
