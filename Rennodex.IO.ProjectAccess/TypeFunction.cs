namespace Rennodex.IO.ProjectAccess
{
    /// <summary>
    /// Kinds of calibration the calculations tell apart: the function codes of
    /// Injection.Component.Function (linear through zero 9, second-order polynomial 1, power 4),
    /// the response used (area, height) and the calibration standard (reference material ГСО,
    /// calibration gas mixture ПГС).
    /// </summary>
    public enum TypeFunction
    {
        Function_SecondOrderPolynomial = 1,
        Power = 4,
        Function_LinearThroughZero = 9,
        SD = 11,
        Area = 20,
        Height = 21,
        MoleFractionImpurity = 22,
        ГСО = 23,
        ПГС = 24,
    }
}
