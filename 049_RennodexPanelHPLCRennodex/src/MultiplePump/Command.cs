namespace Rennodex.Panel.HPLC.Rennodex.MultiplePump
{
    public enum Command
    {
        /// <summary>
        /// Values are the command codes sent to the instrument; the multi-pump uses the same codes
        /// as the single pump.
        /// </summary>
        CommandStartAnalysis = 1,  //Старт работы, отпраляемый ченнал
        CommandStopAnalysis = 2,  //стоп работы, отправляемый ченнал
        CommandStartPrime = 3, //старт прокачки (вкл ШД на макс скорость)
        CommandStopPrime = 4,  //стоп прокачки
        CommandResetErrors = 5,  //Сброс ошибок
        FactoryCalibrationOn = 6,  //Включить заводскую калибровку
        FactoryCalibrationOff = 7,  //Выключить заводскую калибровку
    }
}
