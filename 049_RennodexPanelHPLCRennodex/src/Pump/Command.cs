namespace Rennodex.Panel.HPLC.Rennodex.Pump
{
    /// <summary>
    /// Same codes as the multi-pump commands; keep both enums in step.
    /// </summary>
    public enum Command
    {
        CommandStartAnalysis = 1,  //Старт работы, отпраляемый ченнал
        CommandStopAnalysis = 2,  //стоп работы, отправляемый ченнал
        CommandStartPrime = 3, //старт прокачки (вкл ШД на макс скорость)
        CommandStopPrime = 4,  //стоп прокачки
        CommandResetErrors = 5,  //Сброс ошибок
        FactoryCalibrationOn = 6,  //Включить заводскую калибровку
        FactoryCalibrationOff = 7,  //Выключить заводскую калибровку
    }
}
