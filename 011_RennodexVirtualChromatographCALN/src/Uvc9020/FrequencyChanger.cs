/*
 * Upsamples a signal by linear interpolation, turning each input sample into highFreq/lowFreq
 * points on the straight line from the previous point to that sample.
 */
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.VirtualChromatograph.CALNOREN.Uvc9020
{
    internal static class FrequencyChanger
    {
        private const int LowFreq = 10;
        private const int HighFreq = 50;

        public static float[] IncFreq(this float[] source, float initValue, float lowFreq = LowFreq, float highFreq = HighFreq)
        {
            // With equal rates there is nothing to interpolate, so the input array itself is
            // returned, not a copy.
            if (lowFreq.Equals(highFreq))
                return source;

            // Seeded with initValue so the first sample has a line to start from. Example with the
            // defaults 10 and 50: initValue 0 and source {5} give a=1, b=0 and the points 1, 2, 3,
            // 4, 5.
            var lineData = new List<float> { initValue };

            foreach (var s in source)
            {
                var coeffs = LineCoeffs(lineData.Count - 1, lineData[lineData.Count - 1], lineData.Count - 1 + highFreq/lowFreq, s);
                var a = coeffs.Key;
                var b = coeffs.Value;

                for (var j = 0; j < highFreq / lowFreq; j++)
                {
                    var k = lineData.Count;
                    lineData.Add(a * k + b);
                }
            }

            // Drops the seed; an empty source therefore yields an empty array.
            lineData.RemoveAt(0);
            return lineData.ToArray();
        }

        /// <summary>
        /// Gives the slope and intercept of the line through (x1,y1) and (x2,y2); in IncFreq the
        /// divisor x2 - x1 equals the rate ratio.
        /// </summary>
        private static KeyValuePair<float, float> LineCoeffs(float x1, float y1, float x2, float y2)
        {
            var a = (float)((y2 - y1) / (x2 - x1));
            var b = (float)((x2 * y1 - x1 * y2) / (x2 - x1));
            return new KeyValuePair<float, float>(a, b);
        }
    }
}
