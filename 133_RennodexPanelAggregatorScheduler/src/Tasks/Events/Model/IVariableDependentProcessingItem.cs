/*
 * Contract for a processing item that exposes its variables and asks for more through events: one
 * by a string key, another for the whole set.
 */
using System;
using System.Collections.Generic;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Events.Model
{
	/// <summary>
	/// Интерфэйс зависимости от переменних.
	/// </summary>
	public interface IVariableDependentProcessingItem
	{
		event Func<IVariableDependentProcessingItem, string, ProcessingVariable> OnGetVariable;
		event Func<IVariableDependentProcessingItem, IEnumerable<ProcessingVariable>> OnGetVariables;
		IEnumerable<ProcessingVariable> Variables { get; }
	}
}
