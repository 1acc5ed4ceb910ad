/*
 * Fits a least-squares line to paired samples and returns it as a LinearFunc holding slope K and
 * intercept B, evaluated as K·x + B.
 */
using System.Collections.Generic;
using System;
using System.Linq;

namespace Rennodex.MSD.Settings.UI.Classes
{
    internal static class MathEx
    {
        public static LinearFunc CalcLinear(IList<double> x, IList<double> y)
        {
            // Surplus elements in the longer list are ignored.
            int n = Math.Min(x.Count, y.Count);
            double xy = 0.0;
            double xRes = 0.0;
            double yRes = 0.0;
            double xx = 0.0;
            bool allYEqu = true;

            for (int i = 0; i < n; i++)
            {
                allYEqu &= y[i] == y[0];
                xy += x[i]*y[i];
                xRes += x[i];
                yRes += y[i];
                xx += x[i]*x[i];
            }

            // Example: x={0,1,2}, y={1,3,5} gives n=3, Σxy=13, Σx=3, Σy=9, Σx²=5, so
            // k=(39−27)/(15−9)=2 and b=(45−39)/6=1. Equal y values force k=0; equal x values or
            // n=0 make the shared denominator zero.
            double k = allYEqu ? 0.0 : (n*xy - xRes*yRes)/(n*xx - xRes*xRes);
            double b = (yRes*xx - xRes*xy)/(n*xx - xRes*xRes);

            return new LinearFunc(k, b);
        }
    }

    public class LinearFunc
    {
        public LinearFunc()
        {
        }

        public LinearFunc(double k, double b)
        {
            this.K = k;
            this.B = b;
        }

        public double K { get; set; }

        public double B { get; set; }

        public double Calc(double x)
        {
            return K*x + B;
        }

        public override string ToString()
        {
            return string.Format("Y = {0:F5} · X + {1:F5}", K, B);
        }
    }
}
