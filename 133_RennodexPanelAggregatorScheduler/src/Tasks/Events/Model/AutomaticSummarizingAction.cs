using System.ComponentModel;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Events.Model
{
	/// <summary>
	/// Действия автомата суммализации
	/// </summary>
	[TypeConverter(typeof(ResourceEnumConverter))]
	public enum AutomaticSummarizingAction
	{
		/// <summary>
		/// Проигнорировать работоспособность хроматографа и передать обработку задачи далее.
		/// </summary>
		Ignore = 0,

		/// <summary>
		/// Пропустить выполнение анализа и запустить диагностику прибора. Если диагностика закончится без ошибок, то продолжить выполнение анализов в штатном режиме.
		/// </summary>
		SkipAnalysis = 1,

		/// <summary>
		/// Повторить диагностику перед выполнением следующего анализа
		/// </summary>
		RepeatDiagnostics = 2
	}
}
