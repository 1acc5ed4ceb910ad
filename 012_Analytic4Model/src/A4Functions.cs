/*
 * Calibration function variants, each implementing IA4Function: polynomial, tabular, piecewise and
 * average. Each exposes function_type as a constant read-only string that identifies the variant
 * when it is held as an IA4Function. The string has no setter, so it always matches the concrete
 * class and cannot be overwritten. The polynomial and average variants also carry
 * A4CalibrationStatistics.
 */
using Analytic4.Model.CodeGenerator;

namespace Analytic4.Model
{
    public class A4PolynomialFunction : IA4Function
    {
        [ScriptTypeAttr(ScriptTypes.FunctionType)]
        public string function_type => "polynomial";

        /// <summary>
        /// k and k_delta are separate arrays of nullable doubles; nothing here ties their lengths
        /// to each other or to degree.
        /// </summary>
        public double?[] k { get; set; }

        public double?[] k_delta { get; set; }

        public int degree { get; set; }

        /// <summary>
        /// These four switches are non-nullable bools, so an unset switch reads false.
        /// </summary>
        public bool is_k0_zero { get; set; }

        public bool is_addition { get; set; }

        public bool is_logarithmic { get; set; }

        public bool is_shift { get; set; }

        public A4CalibrationStatistics statistics { get; set; }

        public A4Extra extra { get; set; }
    }

    public class A4TabularFunction : IA4Function
    {
        [ScriptTypeAttr(ScriptTypes.FunctionType)]
        public string function_type => "tabular";

        public double k { get; set; }

        public A4Extra extra { get; set; }
    }

    public class A4PiecewiseFunction : IA4Function
    {
        [ScriptTypeAttr(ScriptTypes.FunctionType)]
        public string function_type => "piecewise";

        public double? zero_quantity { get; set; }

        public Point[] points { get; set; }

        public A4Extra extra { get; set; }
    }

    public class A4AverageFunction : IA4Function
    {
        [ScriptTypeAttr(ScriptTypes.FunctionType)]
        public string function_type => "average";

        public double k { get; set; }

        public A4CalibrationStatistics statistics { get; set; }

        public A4Extra extra { get; set; }
    }

    /// <summary>
    /// freedom and degree are ints that default to 0. The statistical measures are nullable, so a
    /// missing statistic stays null rather than reading 0.
    /// </summary>
    public class A4CalibrationStatistics
    {
        public int freedom { get; set; }

        public double? determination { get; set; }

        public double? standard_deviation { get; set; }

        public double? residual_standard_deviation { get; set; }

        public double? relative_standard_deviation { get; set; }

        public double? average_quantity { get; set; }

        public double? correlation { get; set; }

        public int degree { get; set; }

        public double? relative_delta_k1 { get; set; }
    }
}
