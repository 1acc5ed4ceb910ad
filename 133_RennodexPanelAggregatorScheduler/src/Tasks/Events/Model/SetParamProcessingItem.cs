/*
 * Copies the assigned value carried by ParamId onto the matching instrument parameter, then
 * reports the value that ended up assigned. When the parameter has EnumInfo, the value is shown as
 * its enumeration name.
 */
using System;
using System.Xml.Serialization;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.ParamsHostInstrument;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Events.Model
{
    public class SetParamProcessingItem : ParamDependentProcessingItem
    {
        public override string Id => "SetParamProcessingItem";
        public override string Name => "SetParamProcessingItem";

        public const string ValuePropertyName = "Value";
        private string _value;

        [XmlAttribute]
        public string Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }

        protected override ProcessingResult DoWork()
        {
            // A missing ParamId, or a parameter not found on the instrument, gives an Error result
            // before anything is written.
            if (ParamId == null) return new ProcessingResult(this, ProcessingStatus.Error, "Не задан ParamId");

            Param param = Instrument.Params[ParamId.ToId()];

            if (param == null) return new ProcessingResult(this, ProcessingStatus.Error, $"Не найден параметр {ParamId}");

            // A failed assignment is only logged, and the item still reports success with whatever
            // value the parameter now holds.
            try
            {
                param.Assigned = ParamId.Param.Assigned;
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{2676A948-CD00-4A6D-BE28-6ADAD2F9B876}");
            }
            var result = param.Assigned?.ToString() ?? "";
            EnumInfo info = param.Info as EnumInfo;
            if (info != null)
            {
                try
                {
                    // The assigned value is read as an int and used as an index into Names. For
                    // example, 2 with Names Off, Low, High shows High. Any failure here keeps the
                    // plain text from above.
                    result = info.Names[ParamValueHelper.GetValue<int>(param, p => p.Assigned)];
                }
                catch { }
            }

            return new ProcessingResult(this, ProcessingStatus.Succided, $"Параметру {ParamId} присвоено значение {result}");
        }

        public override ProcessingItem CreateInstance()
        {
            return new SetParamProcessingItem();
        }
    }
}
