using System;
using System.Collections.Generic;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Events.Model
{
	/// <summary>
	/// Интерфэйс вычислений, установки значений переменным.
	/// </summary>
	public interface IVariableInitializerProcessingItem
	{
		/// <summary>
		/// Raised with the values set by InitVariables.
		/// </summary>
		event Action<IEnumerable<ProcessingVariable>> OnInitVariables;
		void InitVariables();
	}
}
