/*
 * PointD with an added Label; the constructor passes coordinates straight to the base class.
 */
namespace Rennodex.Analytic31.CommonClasses
{
	/// <summary>
	/// Координата масс-спектра
	/// </summary>
	public class SpectrPoint : PointD
	{
		public SpectrPoint(double x, double y)
			: base(x, y)
		{
		}

		public string Label { get; set; }
	}
}
