namespace Rennodex.IO.ProjectAccess
{
    /// <summary>
    /// Calibration-function codes a component carries in Injection.Component.Function (-1: none).
    /// 0 and 9 are the one-term linear functions (9: through zero, response factor K), 4 the power
    /// function (lg–lg).
    /// </summary>
    public static class Function
    {
        public const int Linear = 0;
        public const int Quadratic = 1;
        public const int Cubic = 2;
        public const int Polinomial = 3;
        public const int Pow = 4;
        public const int Ln = 5;
        public const int Log = 6;
        public const int Exp = 7;
        public const int Sin = 8;
        public const int CubicPolinomial = 10;
    }

    /// <summary>
    /// Places of the coefficients in Injection.Component.FunctionFactors:
    /// Y = Free + A·x + B·x² + K3·x³.
    /// </summary>
    public static class BaseFunctionParameters
    {
        public const int Free = 0;
        public const int A = 1;
        public const int B = 2;
    }
}
