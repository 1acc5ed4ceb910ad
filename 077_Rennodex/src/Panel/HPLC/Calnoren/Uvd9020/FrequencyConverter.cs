/*
 * Turns each DetectorFrequency member into its numeric rate, so F1, F5, F10 and F50 become 1, 5,
 * 10 and 50.
 */
using System;

namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020
{
    internal static class FrequencyConverter
    {
        public static double ToDouble(this DetectorFrequency detectorFrequency)
        {
            switch (detectorFrequency)
            {
                case DetectorFrequency.F1:
                {
                    return 1;
                }
                case DetectorFrequency.F5:
                {
                    return 5;
                }
                case DetectorFrequency.F10:
                {
                    return 10;
                }
                case DetectorFrequency.F50:
                {
                    return 50;
                }
                // Any other value, including an undefined integer cast to the enum, throws instead
                // of returning a guessed rate.
                default:
                {
                    throw new ArgumentOutOfRangeException(nameof(detectorFrequency));
                }
            }
        }
    }
}
