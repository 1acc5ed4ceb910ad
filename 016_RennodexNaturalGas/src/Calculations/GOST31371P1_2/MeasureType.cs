namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2
{
    /// <summary>
    /// Тип измерений, используемый при построении уравнения регрессии
    /// </summary>
    public enum MeasureType { Equally, NonEqually }
}
