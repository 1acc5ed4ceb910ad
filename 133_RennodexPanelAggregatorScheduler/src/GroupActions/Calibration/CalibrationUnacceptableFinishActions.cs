namespace Rennodex.Panel.Aggregator.Scheduler.GroupActions.Calibration
{
	/// <summary>
	/// Действия, выполняемые при достижении неприемлемого конечного результата
	/// </summary>
	public enum CalibrationUnacceptableFinishActions
	{
		/// <summary>
		/// Восстановить настроки последенго принятого метода
		/// </summary>
		RecoverWithLastAcceptedMethod = 0,

		/// <summary>
		/// Продолжить с текущим методом
		/// </summary>
		ContinueWithCurrentMethod,
	}
}
