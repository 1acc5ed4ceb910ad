namespace Rennodex.VirtualChromatograph.Rennodex.LiquidAutoSampler
{
	/// <summary>
	/// Ошибки автосэмплера
	/// </summary>
	public enum Errors
	{
		/// <summary>
		/// Ошибок нет, продолжаем работу
		/// </summary>
		NoError = 0,

		/// <summary>
		/// Ошибка инициализации
		/// </summary>
		InitError = 1,

		/// <summary>
		/// Ошибка наружной иглы
		/// </summary>
		ExternalNeedleError = 2,

		/// <summary>
		/// Ошибка внутренней иглы
		/// </summary>
		InternalNeedleError = 3,

		/// <summary>
		/// Ошибка оси X
		/// </summary>
		XAxisError = 4,

		/// <summary>
		/// Ошибка оси Y
		/// </summary>
		YAxisError = 5,

		/// <summary>
		/// Ошибка шприца
		/// </summary>
		SyringeError = 6,

		/// <summary>
		/// Ошибка кнопок на LS
		/// </summary>
		TapConnectionError = 7,

		/// <summary>
		/// Ошибка параметров метода
		/// </summary>
		MethodParamError = 8,

		/// <summary>
		/// Ошибка позиционирования виалы
		/// </summary>
		VialPositionError = 9,

		/// <summary>
		/// Виалы нет в штативе
		/// </summary>
		NoVialError = 10,

		/// <summary>
		/// Ошибка позиционирования порта промывки
		/// </summary>
		WashingPortPositionError = 11,

		/// <summary>
		/// Порта промки нет в штативе
		/// </summary>
		NoWashingPortError = 12,

		/// <summary>
		/// Ошибка позиционирования заглушки
		/// </summary>
		TapPositionError = 13,

		/// <summary>
		/// Заглушки нет в штативе
		/// </summary>
		NoTapError = 14,

		/// <summary>
		/// Ошибка позиционирования виалы с растворителем
		/// </summary>
		SolventPositionError = 15,

		/// <summary>
		/// Виалы с растворителем в штативе нет
		/// </summary>
		NoSolventVialError = 16,

		/// <summary>
		/// Ошибка позиционирования Виалы 1
		/// </summary>
		Vial1PositionError = 17,

		/// <summary>
		/// Виалы 1 в штативе нет
		/// </summary>
		NoVial1Error = 18,

		/// <summary>
		/// Ошибка позиционирования Виалы 2
		/// </summary>
		Vial2PositionError = 19,

		/// <summary>
		/// Виалы 2 в штативе нет
		/// </summary>
		NoVial2Error = 20,

		/// <summary>
		/// Останов анализа (нажатие кнопки Stop)
		/// </summary>
		Stop = 240,

		/// <summary>
		/// Останов анализа (нажатие кнопки Stop) для панели управления
		/// </summary>
		StopForPanel = 21,

		/// <summary>
		/// Пауза анализа (нажатие кнопки Pause)"
		/// </summary>
		Pause = 241,

		/// <summary>
		/// Пауза анализа (нажатие кнопки Pause) для панели управления
		/// </summary>
		PauseForPanel = 22,

		/// <summary>
		/// Ошибки связи с автосэмплером
		/// </summary>
		SamplerConnectionError = 23,
	}
}
