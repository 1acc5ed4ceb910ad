/*
 * Sensor sample: the last three bytes form a big-endian integer divided by 10000, so 01 86 A0
 * gives Value 10.0.
 */
namespace Rennodex.Panel.PM2
{
    /// <summary>
    /// Данные по сенсорному датчику
    /// </summary>
    public class SensorSample : Sample
    {
        protected override void DecodeSample(byte[] value)
        {
            DecodeService(value[0]);

            value[0] = 0;

            var data = value[1] << 16 | value[2] << 8 | (value[3]);

            Value = data / 10000.0;
        }
    }
}
