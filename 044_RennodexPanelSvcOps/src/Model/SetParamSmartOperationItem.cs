/*
 * Assigns a value to an instrument parameter found through the aggregator engine. When VariableId
 * is set, the value comes from that processing variable, converted to the parameter's type.
 * Otherwise it comes from the base class's value text or source parameter. Each validation
 * failure, and any exception while converting or assigning, returns an error result instead of
 * throwing.
 */
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.SvcOps.Model
{
	public class SetParamSmartOperationItem : ParamDependentSmartOperationItem
	{
		public override string Id => nameof(SetParamSmartOperationItem);

		public override string Name => "Установка значения параметра";

		public const string VariableIdPropertyName = "VariableId";

		private string _variableId;
		public string VariableId
		{
			get => _variableId;
			set => SetProperty(ref _variableId, value, VariableIdPropertyName);
		}

		protected override ProcessingResult DoWork()
		{
			if (ParamId == null || string.IsNullOrEmpty(ParamId.ParameterId))
				return new ProcessingResult(this, ProcessingStatus.Error, "Не задан параметр");

			// ReSharper disable once HeapView.PossibleBoxingAllocation
			var param = Aggregator.AggregatorEngine.GetParam(ParamId);

			if (param == null)
				return new ProcessingResult(this, ProcessingStatus.Error, $"Не найден параметр {ParamId}");

			ProcessingVariable variable = null;
			// An empty VariableId means no variable is used, but a set one that cannot be resolved
			// is an error rather than a fallback to the value text.
			if (!string.IsNullOrEmpty(VariableId))
			{
				variable = GetVariable(VariableId);
				if (variable == null)
					return new ProcessingResult(this, ProcessingStatus.Error, "Переменная " + VariableId + " отсутствует");
			}

			try
			{
				var value = variable != null
					? FromDouble(variable.Value, param.Info.Type)
					: GetTargetValue(param);

				if (value == null)
					return new ProcessingResult(this, ProcessingStatus.Error, "Не задано значение");

				param.Assigned = value;
			}
			catch (System.Exception exception)
			{
				EventsLogger.Error(this, exception, "{2676A948-CD00-4A6D-BE28-6ADAD2F9B876}");
				return new ProcessingResult(this, ProcessingStatus.Error, 
					$"Не удалось присвоить значение {(variable != null ? $"{VariableId} = {variable.Value}" : Value)} параметру {ParamId}: {exception.Message}");
			}

			// The success message reads Assigned back from the parameter after the write.
			return new ProcessingResult(this, ProcessingStatus.Succided, $"Параметру {ParamId} присвоено значение {param.Assigned}");
		}

		public override SmartOperationItem CreateInstance()
		{
			return new SetParamSmartOperationItem();
		}
	}
}
