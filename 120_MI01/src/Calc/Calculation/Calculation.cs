namespace MI_01.Calc.Calculation
{
    public enum OSKORange
    {
        FromLow, ToHi, InRange
    }

    //Значение Undefines функции если концентрация выходи за диапазон
    public enum UndefinesFHP
    {
        /// <summary>
        /// Choice of result when a concentration lies outside every defined range.
        /// </summary>
        Zero,
        Nan,
        Aproximation,
        ByBorder
    }
}
