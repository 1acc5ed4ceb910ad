using System;

namespace Rennodex.Panel.CommonPM3.Helpers
{
    public static class StringEncodingHelper
    {
        // Допустимые маски для кодировки UTF8
        private static readonly byte[][] Masks =
        {
            new byte[] {192, 128},
            new byte[] {224, 128, 128},
            new byte[] {240, 128, 128, 128}
        };

        /// <summary>
        /// Returns true when every byte of 128 or more starts a sequence of two, three or four
        /// bytes that fits one of the masks.
        /// </summary>
        public static bool IsUtf8Encoding(byte[] source)
        {
            var isUtf8 = true;
            for (var i = 0; i < source.Length; i++)
            {
                if (source[i] < 128)
                {
                    continue;
                }

                foreach (var mask in Masks)
                {
                    isUtf8 = true;
                    for (var j = 0; j < mask.Length; j++)
                    {
                        // в ином случае, если массив байт был завершен
                        if (source.Length <= i + j || // unicode
                            (source[i + j] & mask[j]) != mask[j] || // если байт не входит в диапозон разрешённых кодировок
                            (byte) Math.Abs(source[i + j] - mask[j]) > ((255 ^ mask[j]) >> 1)) // если до верхней границы активного бита в маске х байт или меньше
                        {
                            isUtf8 = false;
                            break;
                        }
                    }

                    if (isUtf8)
                    {
                        // Jumps past the continuation bytes of a matched sequence.
                        i += mask.Length - 1;
                        break;
                    }
                }

                if (!isUtf8)
                {
                    break;
                }
            }

            return isUtf8;
        }
    }
}
