namespace Rennodex.NaturalGas.Calculations.GOST_P_53367_2009
{
    /// <summary>
    /// Reference-mixture values: concentration with its absolute and relative uncertainty.
    /// </summary>
    public struct SeraCheck
    {
        public double C; //Концентрация ГСО
        public double Uabs; //Абсолютная погрешность аттестованного компонента ГСО
        public double Urel; //Относительная погрешность 
    }
}
