/*
 * Lists report sections as integer-backed values, with None as the zero default.
 */
namespace Rennodex.Analytic31.ASTMD2425
{
    /// <summary>
    /// Разделы отчёта.
    /// </summary>
    public enum Sections
    {
        None = 0,

        SF = 1,

        TableK = 2,

        TableL = 3,

        Formulas = 4,
    }
}
