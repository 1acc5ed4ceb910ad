/*
 * Base for steps that target one instrument parameter. It holds the parameter id and the kind of
 * value to use, and both raise change notifications. ParamId starts as a new instance rather than
 * null, and ParamType defaults to Measured.
 */
using Rennodex.Panel.Common;
namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Events.Model
{
    public abstract class ParamDependentProcessingItem : ProcessingItem
    {
        private ParamId _paramId = new ParamId();
        public const string ParamIdPropertyName = "ParamId";

        public ParamId ParamId
        {
            get => _paramId;
            set => SetProperty(ref _paramId, value, ParamIdPropertyName);
        }

        public const string ParamTypePropertyName = "ParamType";
        private ParamType _paramType = ParamType.Measured;

        public ParamType ParamType
        {
            get => _paramType;
            set => SetProperty(ref _paramType, value, ParamTypePropertyName);
        }
    }
}
