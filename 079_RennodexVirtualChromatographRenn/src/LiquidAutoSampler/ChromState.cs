namespace Rennodex.VirtualChromatograph.Rennodex.LiquidAutoSampler
{
	/// <summary>
	/// Усостояния процесса анализа
	/// </summary>
	public enum ChromState
	{ 
		/// <summary>
		/// Пусто
		/// </summary>
		Null = 0,

		/// <summary>
		/// Устройство подготовлено для открытия кюветы детектора
		/// </summary>
		Preparation = 1,

		/// <summary>
		/// Ожидание перед фиксацией положения иглы
		/// </summary>
		Waiting,

		/// <summary>
		/// Фиксация положения иглы
		/// </summary>
		Firing,

		/// <summary>
		/// Готовность устройства к работе
		/// </summary>
		Ready = 4,

		/// <summary>
		/// Подготовка к отводу кюветы детектора
		/// </summary>
		BlowingPreparation = 5,

		/// <summary>
		/// Отвод кюветы детектора
		/// </summary>
		Blowing = 6,

		/// <summary>
		/// Переход автосэмплера в режим Экономия
		/// </summary>
		Economy = 7,

		/// <summary>
		/// Охлаждение
		/// </summary>
		Cooling = 8,

		/// <summary>
		/// Работа в режиме Анализ
		/// </summary>
		Analysis = 9,

		/// <summary>
		/// Фатальная ошибка автосэмплера
		/// </summary>
		FatalError = 10,

		/// <summary>
		/// Используется для того, чтобы исключить повторный запуск метода. 
		/// Такое возможно, если метод запускается с панели не сразу - надо дооживать до статуса Ready.
		/// </summary>
		MethodLaunching = 11,

		/// <summary>
		/// / Используется для того, чтобы исключить повторный запуск анализа. 
		/// Такое возможно, если анализ запускается с панели не сразу - надо дооживать до статуса Ready.
		/// </summary>
		AnalysisLaunching = 12,
	}
}
