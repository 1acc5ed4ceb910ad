/*
 * Mutable point with X and Y doubles, set in the constructor and printed by ToString.
 */
using Rennodex.Chromatogram.Model;

namespace Rennodex.Analytic31.CommonClasses
{
	public class PointD : IPointD
	{
		public PointD(double xVal, double yVal)
		{
			X = xVal;
			Y = yVal;
		}

		/// <summary>
		/// Координата X
		/// </summary>
		public double X { get; set; }

		/// <summary>
		/// Координата Y
		/// </summary>
		public double Y { get; set; }

		public override string ToString()
		{
			// No format provider is given, so the current culture picks the decimal separator.
			return string.Format(@"{0} {1}", X, Y);
		}
	}
}
