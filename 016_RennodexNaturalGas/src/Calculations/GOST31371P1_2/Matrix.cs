/*
 * Small dense-matrix helpers on double[,], mostly written as internal extension methods: inversion
 * by Gauss–Jordan elimination, product, transpose and matrix-vector product. Mult, Transp and
 * MultVector allocate a new result and leave their inputs unchanged. Invert overwrites its
 * argument. Det computes a determinant recursively by cofactor expansion.
 */
namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2
{
    static class Matrix
    {
        /// <summary>
        /// Row operations reduce matr to the identity in place, and the same operations on unit
        /// turn it into the inverse, so the caller's array is destroyed. Rows are never swapped, so
        /// every diagonal element reached during elimination must be nonzero because it is used as
        /// the divisor. Example: [[2,0],[0,4]] becomes [[0.5,0],[0,0.25]].
        /// </summary>
        internal static double[,] Invert(this double[,] matr)
        {
            int n = matr.GetLength(0);
            double[,] unit = new double[n, n];
            for (int i = 0; i < n; i++) unit[i, i] = 1; //единичная матрица создана
            for (int i = 0; i < n; i++)
            {
                double znam = matr[i, i];
                for (int j = n - 1; j >= 0; j--)
                {
                    unit[i, j] /= znam;
                    matr[i, j] /= znam;
                }
                for (int k1 = 0; k1 < n; k1++)
                {
                    if (k1 != i)
                    {
                        // znam is row k1's entry in column i; subtracting that multiple of the
                        // normalised row i sets this entry to zero.
                        znam = matr[k1, i];
                        for (int j = n - 1; j >= 0; j--)
                        {
                            unit[k1, j] -= unit[i, j] * znam;
                            matr[k1, j] -= matr[i, j] * znam;
                        }
                    }
                }
            }
            return unit;
        }

        /// <summary>
        /// The expansion runs along the first row. dop is the minor without row 0 and column i, the
        /// signs alternate by column, and the recursion stops at a 1×1 matrix, so the cost grows
        /// factorially with the size.
        /// </summary>
        private static double Det(double[,] matr)
        {
            int n = matr.GetLength(0);
            double DET = 0;
            if (n > 1)
            {
                double[,] dop = new double[n - 1, n - 1];
                for (int i = 0; i < n; i++)
                {
                    for (int k = 0; k < n - 1; k++)
                    {
                        for (int t = 0; t < n - 1; t++)
                        {
                            dop[k, t] = matr[k + 1, t < i ? t : t + 1];
                        }
                    }
                    DET += matr[0, i] * (i % 2 == 0 ? 1 : -1) * Det(dop);
                }
            }
            else
            {
                DET = matr[0, 0]; //DET матрицы порядка 1
            }
            return DET;
        }

        /// <summary>
        /// matr1's column count must equal matr2's row count; the inner loop takes its length x
        /// from matr1 and indexes matr2 up to it.
        /// </summary>
        internal static double[,] Mult(this double[,] matr1, double[,] matr2)
        {
            int m = matr1.GetLength(0);
            int n = matr2.GetLength(1);
            int x = matr1.GetLength(1);
            double[,] res = new double[m, n];
            for (int i = 0; i < m; i++)
            {
                for (int k = 0; k < n; k++)
                {
                    res[i, k] = 0;
                    for (int j = 0; j < x; j++)
                    {
                        res[i, k] += matr1[i, j] * matr2[j, k];
                    }
                }
            }
            return res;
        }

        internal static double[,] Transp(this double[,] matr)
        {
            int m = matr.GetLength(0);
            int n = matr.GetLength(1);
            double[,] res = new double[n, m];
            for (int i = 0; i < n; i++)
            {
                for (int k = 0; k < m; k++)
                {
                    res[i, k] = matr[k, i]; //транспонирование матрицы
                }
            }
            return res;
        }

        /// <summary>
        /// vector must have at least as many elements as matr has columns.
        /// </summary>
        internal static double[] MultVector(double[,] matr, double[] vector)
        {
            int m = matr.GetLength(0);
            int n = matr.GetLength(1);
            double[] result = new double[m];
            for (int i = 0; i < m; i++)
            {
                result[i] = 0;
                for (int k = 0; k < n; k++)
                {
                    result[i] += matr[i, k] * vector[k];
                }
            }
            return result;
        }
    }
}
