/*
 * Raises the sample rate of a float series by linear interpolation, inserting highFreq/lowFreq
 * points for each input sample.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020
{
    internal static class FrequencyChanger
    {
        private const int LowFreq = 10;
        private const int HighFreq = 50;

        public static float[] IncFreq(this float[] source, float initValue, float lowFreq = LowFreq, float highFreq = HighFreq)
        {
            if (lowFreq.Equals(highFreq))
            {
                return source;
            }

            var result = new List<float>(2 * source.Length + 1){initValue};
            foreach (float value in source)
            {
                // Fits a line from the last output point, at its own index, to the next input
                // value placed ratio steps further on. With the defaults 10 and 50, input [10]
                // after initValue 0 gives k = 2 and b = 0, and outputs 2, 4, 6, 8, 10.
                var (k, b) = LineCoeffs(result.Count - 1, result[^1], (result.Count - 1) + ((float) highFreq / lowFreq), value);
                for (int index = 0; index < (float) highFreq / lowFreq; index++)
                {
                    int count = result.Count;
                    result.Add(k * count + b);
                }
            }
            // Drops the initValue seed, so an empty source yields an empty array.
            result.RemoveAt(0);
            return result.ToArray();
        }

        private static (float k, float b) LineCoeffs(float x1, float y1, float x2, float y2)
        {
            var k = (y2 - y1)/(x2 - x1);
            var b = (x2*y1 - x1*y2)/(x2 - x1);
            return (k,b);
        }
    }
}
