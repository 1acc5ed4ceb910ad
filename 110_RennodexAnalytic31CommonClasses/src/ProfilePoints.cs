using Rennodex.Chromatogram.Model;

namespace Rennodex.Analytic31.CommonClasses
{
	/// <summary>
	/// Профиль
	/// </summary>
	public class ProfilePoints
	{
		/// <summary>
		/// Создать профиль
		/// </summary>
		/// <param name="points">Точки</param>
		/// <param name="max">Максимальное значение Y</param>
		public ProfilePoints(IPointD[] points, double max)
		{
			Points = points;
			Max = max;
		}

		/// <summary>
		/// Точки
		/// </summary>
		public IPointD[] Points { get; private set; }

		/// <summary>
		/// В случае Points равным null - профиль не рассчитан
		/// </summary>
		public bool IsValid
		{
			get
			{
				// Max has no meaning when the profile is invalid.
				return !object.ReferenceEquals(Points, null);
			}
		}

		/// <summary>
		/// Максимальный Y
		/// </summary>
		public double Max { get; private set; }
	}
}
