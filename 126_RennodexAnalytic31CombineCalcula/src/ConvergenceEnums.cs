namespace Rennodex.Analytic31.Combine.Calculations
{
	/// <summary>
	/// Функция, по которой расчитывается сходимость в диапазоне.
	/// </summary>
	public enum ConvergenceFunction
	{
		/// <summary>
		/// Линейная: коэффициент A.
		/// </summary>
		Linear,
		/// <summary>
		/// Параболическая: коэффициенты A, B и D.
		/// </summary>
		Parabolic
	}

	/// <summary>
	/// Выводить ли компонент в результат, если его концентрация выходит за диапазоны.
	/// </summary>
	public enum ConvergenceConcOutOfRange
	{
	}
}
