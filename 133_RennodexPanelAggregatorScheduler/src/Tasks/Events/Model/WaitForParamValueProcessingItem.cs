/*
 * Blocks until an instrument parameter reaches the assigned value carried by ParamId, checking
 * either the parameter's assigned or its measured value; Interrupt can stop the wait. Values are
 * compared by their serialized text, so arrays and single values go through the same comparison.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.ParamsHostInstrument;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Events.Model
{
    public class WaitForParamValueProcessingItem : ParamDependentProcessingItem, IInterruptibleProcessingItem
    {
        public override string Id => "WaitForParamValueProcessingItem";
        public override string Name => "WaitForParamValueProcessingItem";

        private bool _isInterrupted = false;

        protected override ProcessingResult DoWork()
        {
            // The flag is cleared at the start, so an Interrupt made before the run began has no
            // effect on this run.
            _isInterrupted = false;

            if (ParamId == null) return new ProcessingResult(this, ProcessingStatus.Error, "Не задан ParamId");

            var param = Instrument.Params[ParamId.ToId()];

            if (param == null)
            {
                return new ProcessingResult(this, ProcessingStatus.Error, $"Параметр {ParamId} не найден");
            }

            switch (ParamType)
            {
                case ParamType.Assigned:
                    // A value that is not IEnumerable is wrapped in a one-element array, so
                    // Serializer.ToString always receives a sequence. A string is already
                    // IEnumerable and is passed as it is.
                    WaitHelper.Wait(() => Serializer.ToString(param.Assigned as IEnumerable ?? new[] { param.Assigned }) == Serializer.ToString(ParamId.Param.Assigned as IEnumerable ?? new[] { ParamId.Param.Assigned }),
                        10,
                        () => _isInterrupted);
                    break;

                case ParamType.Measured:
                    // Measured mode compares the live measured reading with the target's assigned
                    // value.
                    WaitHelper.Wait(() => Serializer.ToString(param.Measured as IEnumerable ?? new[] { param.Measured }) == Serializer.ToString(ParamId.Param.Assigned as IEnumerable ?? new[] { ParamId.Param.Assigned }),
                        10,
                        () => _isInterrupted);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            // An interrupted wait gives Failed rather than Error; otherwise the wait counts as a
            // success.
            if (!_isInterrupted)
                return new ProcessingResult(this, ProcessingStatus.Succided, $"Ожидание параметра {ParamId} завершено успешно");
            else
                return new ProcessingResult(this, ProcessingStatus.Failed, $"Ожидание параметра {ParamId} прервано");

        }

        public override ProcessingItem CreateInstance()
        {
            return new WaitForParamValueProcessingItem();
        }

        public void Interrupt()
        {
            _isInterrupted = true;
        }
    }
}
