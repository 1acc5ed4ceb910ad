using System.ComponentModel;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Model
{
	/// <summary>
	/// Состояний точка синхронизации
	/// </summary>
	[TypeConverter(typeof(ResourceEnumConverter))]
	public enum SchedulerSyncPointStatus
	{
		/// <summary>
		/// Переход в состояние ожидания от задачи синхронизации. 
		/// </summary>
		Waiting = 0x00,

		/// <summary>
		/// Переход в состояние выполнения работ, несколько задач синхронизации. 
		/// </summary>
		Synchronizing = 0x01,

		/// <summary>
		/// Состояние выполнения работ, перешли только задачи которые входят в группу, остальные ждут в состоянии Синхронизация. 
		/// </summary>
		Processing = 0x02,

		/// <summary>
		/// Переход в состояние Завершено выполнение. 
		/// </summary>
		Finished = 0x03
	}
}
