namespace Rennodex.NaturalGas.Ejection
{
    /// <summary>
    /// Базовый класс проверки на выбросы
    /// </summary>
    public abstract class EjectionCheckBase
    {
        /// <summary>
        /// описание проверки
        /// </summary>
        public EjectionDescription Description { get; protected set; }
        /// <summary>
        /// установочные данные
        /// </summary>
        protected EjectionSetupData EjectionSetupData;
        /// <summary>
        /// дополнительная проверка
        /// </summary>
        public IEjectionCheck DopCheck { get; set; }
        /// <summary>
        /// настройка проверки
        /// </summary>
        /// <param name="sdta"></param>
        public void SetupCalculation(EjectionSetupData sdta)
        {
            // The same setup data is passed to DopCheck, so a chained check rounds in the same
            // way.
            EjectionSetupData = sdta;
            if (DopCheck != null)
                DopCheck.SetupCalculation(EjectionSetupData);
        }
    }
}
