namespace Rennodex.VirtualChromatograph.Rennodex.LiquidAutoSampler
{
	/// <summary>
	/// Индексы (номера) пакетов (передаются в виде одного байта)
	/// </summary>
	public enum FrameName
	{
		/// <summary>
		/// Запрос данных (маркер начала запроса)
		/// </summary>
		InfoRequest = 1,

		/// <summary>
		/// Конфигурация
		/// </summary>
		Configuration,

		/// <summary>
		/// Режим работы
		/// </summary>
		Mode,

		/// <summary>
		/// Состояние хроматографа
		/// </summary>
		ChromatographState,

		/// <summary>
		/// Данные диагностики
		/// </summary>
		StartDiagnostics,

		/// <summary>
		/// Управляющая команда
		/// </summary>
		Command = 7,

		/// <summary>
		/// Калибровка
		/// </summary>
		Calibration,
	}
}
