namespace Rennodex.NaturalGas.Ejection
{
	/// <summary>
	/// Контроль на выбросы
	/// </summary>
	public interface IEjectionCheck
	{
		/// <summary>
		/// Описание
		/// </summary>
		EjectionDescription Description { get; }

		/// <summary>
		/// Дополнительный контроль экстремальных точек
		/// </summary>
		IEjectionCheck DopCheck { get; set; }

		/// <summary>
		/// Округление фактической и критической статистики при выводе на экран и в отчет
		/// </summary>
		int KritRound { get; }

		/// <summary>
		/// Настройка расчета
		/// </summary>
		void SetupCalculation(EjectionSetupData sdta);

		/// <summary>
		/// Запустить
		/// </summary>
		/// <param name="responces">Массив значений отклика для которого необходимо проверить на выбросы</param>
		/// <param name="ejectsNumbers">Начиная с первого элемента - номера массива responces, которые определены как выбросы</param>
		/// <param name="fact">Фактическое значение статистики для наибольшего числа в массиве откликов</param>
		/// <param name="krit">Критеческое значение для фактической статистики fact</param>
		/// <returns>Указанные в ejectsNumbers выбросы, если они есть</returns>
		int StartCalculation(double[] responces, out int[] ejectsNumbers, out double fact, out double krit);
	}
}
