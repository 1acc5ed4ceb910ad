/*
 * Maps each of the four DetectorFrequency members to its numeric value as a double.
 */
namespace Rennodex.VirtualChromatograph.CALNOREN.Uvc9020
{
    internal static class FrequencyConverter
    {
        public static double ToDouble(this DetectorFrequency detectorFrequency)
        {
            switch (detectorFrequency)
            {
                case DetectorFrequency.F1:
                    return 1.0;
                case DetectorFrequency.F5:
                    return 5.0;
                case DetectorFrequency.F10:
                    return 10.0;
                case DetectorFrequency.F50:
                    return 50.0;
                // Any other value, such as an undefined integer cast to the enum, throws
                // ArgumentOutOfRangeException.
                default:
                    throw new System.ArgumentOutOfRangeException("detectorFrequency");
            }
        }
    }
}
