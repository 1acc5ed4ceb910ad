namespace Rennodex.Analytic31.ASTMD2425
{
    /// <summary>
    /// Тип хроматограммы
    /// </summary>
    public enum ASTMD2425ChromatogramType
    {
        /// <summary>
        /// Values are explicit; keep them fixed if stored or passed as integers.
        /// </summary>
        Aromatic = 0,

        Saturate = 1,
    }
}
