namespace Rennodex.PowerTools.UpsClients
{
	/// <summary>
	/// Параметры ИБП
	/// </summary>
	public class UpsClientData
	{
		/// <summary>
		/// Входное напряжение
		/// </summary>
		public double InputVoltage { get; set; }

		/// <summary>
		/// Входное напряжение при сбое
		/// </summary>
		public double InputFaultVoltage { get; set; }

		/// <summary>
		/// Частота входного напряжения
		/// </summary>
		public double InputFrequency { get; set; }

		/// <summary>
		/// Выходное напряжение
		/// </summary>
		public double OutputVoltage { get; set; }

		/// <summary>
		/// Температура
		/// </summary>
		public double Temperature { get; set; }

		/// <summary>
		/// Нагрузка, %
		/// </summary>
		public double Load { get; set; }

		/// <summary>
		/// Уровень заряда батареи
		/// </summary>
		public double Percentage { get; set; }

		/// <summary>
		/// АС присутствует
		/// </summary>
		public bool AC { get; set; } = true;

		/// <summary>
		/// Физическое состояние ИБП
		/// </summary>
		public bool UpsPresent { get; set; } 
	}
}
