/*
 * A parameter operation that also keeps a start channel number, stored with its other state.
 */
using System;

namespace Rennodex.Panel3.Maintenance.Operations
{
    [Serializable]
    public class StartOperation : ParameterOperation
    {
        private int _startChannel;

        public virtual int StartChannel
        {
            get => _startChannel;
            set => SetProperty(ref _startChannel, value);
        }
    }
}
