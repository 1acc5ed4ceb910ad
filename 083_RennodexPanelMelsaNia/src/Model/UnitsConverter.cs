using System;

namespace Rennodex.Panel.MelsaNia.Model
{
    /// <summary>
    /// Pressure values between the units of PressureUnits.
    /// </summary>
    internal static class UnitsConverter
    {
        public static double Convert(double value, PressureUnits from, PressureUnits to)
        {
            return value * KiloPascals(from) / KiloPascals(to);
        }

        /// <summary>
        /// How many kPa one unit is.
        /// </summary>
        private static double KiloPascals(PressureUnits unit)
        {
            switch (unit)
            {
                case PressureUnits.kPa:
                    return 1;
                default:
                    throw new ArgumentOutOfRangeException(nameof(unit), unit, null);
            }
        }
    }
}
