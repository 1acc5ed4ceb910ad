/*
 * Contract for an item that stores processing variables, accepting any number at once and
 * returning them.
 */
using System.Collections.Generic;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Events.Model
{
	/// <summary>
	/// Интерфейс хранения переменных.
	/// </summary>
	public interface IVariablesContainerProcessingItem
	{
		IEnumerable<ProcessingVariable> GetVariables();
		void AddVariables(params ProcessingVariable[] variables);
	}
}
