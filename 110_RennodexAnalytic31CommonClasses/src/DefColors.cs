/*
 * Supplies a fixed palette of twelve opaque colors, a round-robin picker over it, and extension
 * methods that pack a Color into an ARGB int and back. The static constructor fills Colors and
 * DefaultColor before any member is used. NextColor advances a shared counter that only Reset
 * rewinds.
 */
using System.Linq;
using System.Windows.Media;

namespace Rennodex.Analytic31.CommonClasses
{
    public static class DefColors
    {
        public static Color CacheColor = Color.FromArgb(255, 240, 240, 240);
        private static long _num;

        public static void Reset()
        {
            _num = 0;
        }

        public static Color NextColor
        {
            // The counter grows on every read and is reduced modulo the palette size, so the
            // thirteenth read after Reset returns Colors[0] again.
            get { return Colors[_num++ % Colors.Count()]; }
        }

        public static int DefaultColor { get; private set; }

        static DefColors()
        {
            Color[] colors = {
                                 new Color {A = 255, R = 000, G = 000, B = 000},
                                 new Color {A = 255, R = 000, G = 000, B = 255},
                                 new Color {A = 255, R = 255, G = 000, B = 000},
                                 new Color {A = 255, R = 000, G = 128, B = 000},
                                 new Color {A = 255, R = 128, G = 000, B = 128},
                                 new Color {A = 255, R = 000, G = 128, B = 128},
                                 new Color {A = 255, R = 000, G = 000, B = 128},
                                 new Color {A = 255, R = 190, G = 000, B = 000},
                                 new Color {A = 255, R = 128, G = 128, B = 000},
                                 new Color {A = 255, R = 200, G = 100, B = 000},
                                 new Color {A = 255, R = 128, G = 000, B = 000},
                                 new Color {A = 255, R = 000, G = 128, B = 255}
                             };

            Colors = colors;
            DefaultColor = ToInt(colors[0]);
        }

        public static Color[] Colors { get; private set; }

        /// <summary>
        /// Alpha goes into the top byte, so any alpha of 128 or more gives a negative int; opaque
        /// blue (255,0,0,255) packs to 0xFF0000FF, which is -16776961.
        /// </summary>
        public static int ToInt(this Color color)
        {
            return (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
        }

        /// <summary>
        /// Each channel is shifted down and masked with 255, which undoes ToInt even for negative
        /// values because the mask drops the sign bits.
        /// </summary>
        public static Color ToColor(this int integer)
        {
            return new Color
                          {
                              A = System.Convert.ToByte((integer >> 24) & 255),
                              R = System.Convert.ToByte((integer >> 16) & 255),
                              G = System.Convert.ToByte((integer >> 8) & 255),
                              B = System.Convert.ToByte(integer & 255)
                          };
        }
    }
}
