namespace Rennodex.NaturalGas.Ejection
{
    /// <summary>
    /// Установочные данные проверки на выбросы
    /// </summary>
    public class EjectionSetupData
    {
        /// <summary>
        /// каталог справочных данных
        /// </summary>
        public string ReferenceDirectory { get; set; }
        /// <summary>
        /// процент
        /// </summary>
        public int Percent { get; set; }
        /// <summary>
        /// длина округления в отчете
        /// </summary>
        public int ReportRoundLength { get; set; }
    }
}
