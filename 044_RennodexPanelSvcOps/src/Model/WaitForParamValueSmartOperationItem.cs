/*
 * Waits until a device parameter reaches a target value, checking about once a second. It reads
 * the assigned or measured value depending on ParamType. A numeric target is met within Tolerance,
 * and any other target needs an exact text match. The wait has no time limit: only reaching the
 * value or a call to Interrupt ends it, and an interrupted wait reports Failed.
 */
using Rennodex.Panel.Common;

namespace Rennodex.Panel.SvcOps.Model
{
    public class WaitForParamValueSmartOperationItem : ParamDependentSmartOperationItem, IInterruptibleProcessingItem
    {
	    private bool _isInterrupted;

	    public override string Id => "WaitForParamValueSmartOperationItem";
	    public override string Name => "Ожидание значения параметра";

        protected override ProcessingResult DoWork()
        {
	        // Cleared at the start of each run, so an interrupt from an earlier run does not end
	        // this one at once.
	        _isInterrupted = false;
            if (ParamId == null || string.IsNullOrEmpty(ParamId.ParameterId))
                return new ProcessingResult(this, ProcessingStatus.Error, "Не задан параметр");
            var param = Aggregator.AggregatorEngine.GetParam(ParamId);
            if (param == null)
                return new ProcessingResult(this, ProcessingStatus.Error, $"Параметр {ParamId} не найден");
            var value = GetTargetValue(param);
            if (value == null)
                return new ProcessingResult(this, ProcessingStatus.Error, "Не задано значение");
            // Decided once per run. If the target is not numeric, every check falls back to
            // comparing text.
            var isNumber = TryGetDouble(value, out var targetNumber);
            var targetText = ValueToString(value);
            while (!_isInterrupted && !IsReached(ParamType == ParamType.Assigned ? param.Assigned : param.Measured, isNumber, targetNumber, targetText))
                System.Threading.Thread.Sleep(1000);
            return _isInterrupted
                ? new ProcessingResult(this, ProcessingStatus.Failed, $"Ожидание параметра {ParamId} прервано")
                : new ProcessingResult(this, ProcessingStatus.Succided, $"Ожидание параметра {ParamId} завершено успешно");
        }

        private bool IsReached(object? current, bool isNumber, double target, string? targetText)
        {
	        // Example: target 100 with Tolerance 0.5 is met by 99.6 or 100.5, but not by 99.4. A
	        // current value that is not numeric is compared as text even when the target is
	        // numeric.
	        if (isNumber && TryGetDouble(current, out var number))
		        return Math.Abs(number - target) <= Tolerance;
	        return ValueToString(current) == targetText;
        }

        private double _tolerance = 0.5;

        public double Tolerance
        {
            get => _tolerance;
            set => SetProperty(ref _tolerance, value, TolerancePropertyName);
        }

        public const string TolerancePropertyName = "Tolerance";

        public override SmartOperationItem CreateInstance()
        {
	        return new WaitForParamValueSmartOperationItem();
        }

        /// <summary>
        /// Called by the engine's Stop from another thread. The polling loop sees it within about
        /// one second.
        /// </summary>
        public void Interrupt()
        {
			_isInterrupted = true;
        }
    }
}
