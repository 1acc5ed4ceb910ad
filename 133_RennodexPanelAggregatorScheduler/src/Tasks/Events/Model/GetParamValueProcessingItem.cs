/*
 * Copies one instrument parameter value, either Assigned or Measured, into a named scheduler
 * variable. The host resolves variables through the OnGetVariable and OnGetVariables events.
 * Checks run in order: parameter id, parameter lookup, variable id, then variable lookup. Each
 * failed check returns an Error result instead of throwing.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Events.Model
{
	public class GetParamValueProcessingItem : ParamDependentProcessingItem, IVariableDependentProcessingItem
	{
		public override string Id => "GetParamValueProcessingItem";
		public override string Name => "GetParamValueProcessingItem";

		/// <summary>
		/// The result comes back as an Error ProcessingResult whenever something is missing. Only
		/// an unsupported ParamType throws.
		/// </summary>
		protected override ProcessingResult DoWork()
		{
			if (ParamId == null)
				return new ProcessingResult(this, ProcessingStatus.Error, "Не задан идентификатор параметра");
			var param = Instrument.Params[this.ParamId.ToId()];
			if (param == null)
				return new ProcessingResult(this, ProcessingStatus.Error, $"Отсутствует параметр {this.ParamId}");
			if (string.IsNullOrEmpty(VariableId))
				return new ProcessingResult(this, ProcessingStatus.Error, "Не задана переменная");
			// When no handler is subscribed, this yields null and ends in the "variable missing"
			// error. With several handlers, only the last handler's return value is used.
			var variable = OnGetVariable?.Invoke(this, VariableId);
			if (variable == null) return new ProcessingResult(this, ProcessingStatus.Error, "Переменная " + VariableId + " отсуствует");
			switch (ParamType)
			{
				case ParamType.Assigned:
					// Both branches read the value as double through GetValue with a selector over
					// the parameter's fields.
					variable.Value = param.GetValue<double>(p => p.Assigned);
					break;
				case ParamType.Measured:
					variable.Value = param.GetValue<double>(p => p.Measured);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			return new ProcessingResult(this, ProcessingStatus.Succided, $"Переменной {VariableId} присвоено значение {variable.Value}");
		}

		public string VariableId
		{
			get => _variableId;
			set => SetProperty(ref _variableId, value, VariableIdPropertyName);
		}

		public override ProcessingItem CreateInstance()
		{
			return new GetParamValueProcessingItem();
		}

		public event Func<IVariableDependentProcessingItem, string, ProcessingVariable> OnGetVariable;
		public event Func<IVariableDependentProcessingItem, IEnumerable<ProcessingVariable>> OnGetVariables;

		public IEnumerable<ProcessingVariable> Variables
		{
			// Returns null when no handler is attached to OnGetVariables.
			get { return OnGetVariables?.Invoke(this); }
		}

		public const string VariableIdPropertyName = "VariableId";
		private string _variableId;
	}
}
