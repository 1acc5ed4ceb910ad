/*
 * Reads an instrument parameter from the aggregator engine and stores its assigned or measured
 * value, as a double, in the processing variable named by VariableId. DoWork checks the parameter
 * id, the parameter lookup, the variable id and the variable lookup, in that order. It returns an
 * error result at the first failure. The variable is resolved through the GetVariable hook that
 * the host supplies via the base class's events.
 */
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.SvcOps.Model
{
	public class GetParamValueProcessingItem : ParamDependentSmartOperationItem
	{
		public override string Id => nameof(GetParamValueProcessingItem);
		public override string Name => "Считать значение параметра";

		protected override ProcessingResult DoWork()
		{
			if (ParamId == null)
				return new ProcessingResult(this, ProcessingStatus.Error, "Не задан идентификатор параметра");

			var param = Aggregator.AggregatorEngine.GetParam(ParamId);

			if (param == null)
				return new ProcessingResult(this, ProcessingStatus.Error, $"Отсутствует параметр {ParamId}");

			if (string.IsNullOrEmpty(VariableId))
				return new ProcessingResult(this, ProcessingStatus.Error, "Не задана переменная");

			var var = GetVariable(VariableId);

			if (var == null)
				return new ProcessingResult(this, ProcessingStatus.Error, "Переменная " + VariableId + " отсуствует");

			// Only Assigned and Measured are handled, so any other ParamType value throws rather
			// than returning an error result.
			switch (ParamType)
			{
				case ParamType.Assigned:
					var.Value = ParamValueHelper.GetValue<double>(param, p => p.Assigned);
					break;

				case ParamType.Measured:
					var.Value = ParamValueHelper.GetValue<double>(param, p => p.Measured);
					break;

				default:
					throw new System.ArgumentOutOfRangeException();
			}

			return new ProcessingResult(this, ProcessingStatus.Succided, $"Переменной {VariableId} присвоено значение {var.Value}");
		}

		public const string VariableIdPropertyName = "VariableId";

		private string _variableId;
		public string VariableId
		{
			get => _variableId;
			set => SetProperty(ref _variableId, value, VariableIdPropertyName);
		}

		public override SmartOperationItem CreateInstance()
		{
			return new GetParamValueProcessingItem();
		}

	}
}
