namespace Rennodex.Analytic31.Gost31369_2021
{
	/// <summary>
	/// Параметры конвертации из СИ в другие единицы измерения
	/// </summary>
	public enum ConvertUnits
	{
		/// <summary>
		/// Отсутствует
		/// </summary>
		None,
		/// <summary>
		/// Высшая молярная теплота сгорания из МДж в BTU
		/// </summary>
		CombustionHeatMolarSi2Eng,
		/// <summary>
		/// Высшая массовая теплота сгорания из МДж/кг в BTU/lb
		/// </summary>
		CombustionHeatMassSi2Eng,
		/// <summary>
		/// Высшая объёмная теплота сгорания из МДж/м³ в BTU/ft³
		/// </summary>
		CombustionHeatVolumeSi2Eng
	}
}
