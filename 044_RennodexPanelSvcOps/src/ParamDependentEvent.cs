/*
 * Base for steps that act on one instrument parameter addressed by a ServiceParamId. GetInstrument
 * looks the address up among Aggregator.Engine.Instruments. GetParam then reads the parameter from
 * that instrument's Params by device id, device number and parameter id, so Aggregator must be set
 * first. ParamType tells subclasses whether to use the measured or the assigned value.
 */
using System;
using System.Linq;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using System.Xml.Serialization;

namespace Rennodex.Panel.SvcOps
{
    [Serializable]
    public abstract class ParamDependentEvent : ServiceOperationEvent
    {
        /// <summary>
        /// Starts as an empty address rather than null, so ParamId can be read before one is
        /// assigned.
        /// </summary>
        private ServiceParamId _paramId = new ServiceParamId();
        private bool _isDeviceSynchronized = true;

        protected ParamDependentEvent()
        {
        }

        public ServiceParamId ParamId
        {
            get
            {
                return _paramId;
            }
            set
            {
                // The old address is taken before SetProperty replaces the field, so handlers
                // receive both; they are called only when SetProperty reports a change.
                var oldValue = _paramId;

                if (SetProperty(ref _paramId, value))
                {
                    RaiseParamIdChanged(this, oldValue, value);
                }
            }
        }

        protected T GetInstrument<T>(ServiceParamId paramId) where T: IInstrument
        {
            // A match needs the same instrument index and id and a value of type T, so an
            // instrument at the right address but of another type is not returned.
            return
                (T)Aggregator.Engine.Instruments.FirstOrDefault(
                    i => i.Key.Index == paramId.InstrumentIndex && i.Key.Id == paramId.InstrumentId && i.Value is T).Value;
        }

        protected Param GetParam(ServiceParamId paramId)
        {
            var instrument = GetInstrument<IInstrument>(paramId);

            // When no instrument is found this gives null without touching Params.
            return instrument == null ? null : instrument.Params[paramId.DeviceId, paramId.DeviceNumber, paramId.ParamId];
        }

        public bool IsDeviceSynchronized
        {
            get
            {
                return _isDeviceSynchronized;
            }

            set
            {
                SetProperty(ref _isDeviceSynchronized, value);
            }
        }

        private ParamType _paramType;

        public ParamType ParamType
        {
            get
            {
                return _paramType;
            }
            set
            {
                SetProperty(ref _paramType, value);
            }
        }

        public event Action<ParamDependentEvent, ServiceParamId, ServiceParamId> ParamIdChanged;

        protected virtual void RaiseParamIdChanged(ParamDependentEvent arg1, ServiceParamId arg2, ServiceParamId arg3)
        {
            var handler = ParamIdChanged;

            if (handler != null)
            {
                handler(arg1, arg2, arg3);
            }
        }
    }
}
