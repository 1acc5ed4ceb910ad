using System.ComponentModel;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Events.Model
{
	/// <summary>
	/// Перечисление команд хроматографа
	/// </summary>
	[TypeConverter(typeof(ResourceEnumConverter))]
	public enum ChromatographCommand
	{
		/// <summary>
		/// Нет команды
		/// </summary>
		None = 0,

		/// <summary>
		/// Запустить метод
		/// </summary>
		RunMethod,

		/// <summary>
		/// Запустить сбор сигнала
		/// </summary>
		StartAnalysis,

		/// <summary>
		/// Остановить сбор сигнала
		/// </summary>
		StopAnalysis,

		/// <summary>
		/// По режиму гашения
		/// </summary>
		Cooling,

		/// <summary>
		/// По режиму розжига
		/// </summary>
		Ignition,

		///<summary>
		/// Сохранить файл конфигурации планировщика
		///</summary>
		SaveConfig
	}
}
