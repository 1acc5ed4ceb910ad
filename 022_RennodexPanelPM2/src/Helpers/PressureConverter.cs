namespace Rennodex.Panel.PM2.Helpers
{
    /// <summary>
    /// Pressure units of the gas calculation: kilopascal and dyne per square centimetre (the CGS unit
    /// the calculator works in; 101.3 kPa = 1013000).
    /// </summary>
    public enum PressureUnits
    {
        psuKPA,
        psuDIN,
    }

    public static class PressureConverter
    {
        private const double DinPerKpa = 10000d;

        public static double Convert(double value, PressureUnits from, PressureUnits to)
        {
            if (from == to)
                return value;
            return from == PressureUnits.psuKPA ? value * DinPerKpa : value / DinPerKpa;
        }
    }
}
