namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2
{
    /// <summary>
    /// Критерий проверки на выбросы
    /// </summary>
    public enum EjectCheck { None, Grubs1, Grubs2, Grubs3, Normal };
}
