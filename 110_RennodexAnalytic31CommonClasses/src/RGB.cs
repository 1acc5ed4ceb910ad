using System;
using System.Linq;
using System.Windows.Media;

namespace Rennodex.Analytic31.CommonClasses
{
	/// <summary>
	/// Структура RGB цвета (все компоненты лежат в интервале [0, 1])
	/// </summary>
	public struct RGB
	{
		/// <summary>
		/// Интенсивность красного цвета (в интервале [0, 1])
		/// </summary>
		public double R;

		/// <summary>
		/// Интенсивность зелёного цвета (в интервале [0, 1])
		/// </summary>
		public double G;

		/// <summary>
		/// Интенсивность синего цвета (в интервале [0, 1])
		/// </summary>
		public double B;

		public RGB(double r, double g, double b)
		{
			R = r;
			G = g;
			B = b;
		}

		/// <summary>
		/// Преобразовать в Color (байтовые значения)
		/// </summary>
		/// <returns></returns>
		public Color ToColor()
		{
			return Color.FromRgb(ToByte(R), ToByte(G), ToByte(B));
		}

		/// <summary>
		/// Конвертировать из [0, 1] в байт [0, 255]
		/// </summary>
		/// <param name="v"></param>
		/// <returns></returns>
		private static byte ToByte(double v)
		{
			// Out-of-range input is clamped rather than rejected, so -0.2 gives 0 and 1.3 gives
			// 255.
			double d = Math.Min(1d, Math.Max(0d, v));
			// Rounding to nearest, so 0.5 gives 127.5 and becomes 128.
			return (byte)Math.Round(255d * d);
		}

		/// <summary>
		/// Конвертировать из [0, 255] в [0, 1]
		/// </summary>
		/// <param name="v"></param>
		/// <returns></returns>
		private static double ToDouble(byte v)
		{
			return (double)v / 255d;
		}

		/// <summary>
		/// Inverse of ToColor up to rounding; alpha is dropped and ToColor always returns an opaque
		/// colour.
		/// </summary>
		public static RGB FromColor(Color c)
		{
			return new RGB()
			{
				R = ToDouble(c.R),
				G = ToDouble(c.G),
				B = ToDouble(c.B),
			};
		}
	}
}
