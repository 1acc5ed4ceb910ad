/*
 * Contract for a disposable channel that holds parameters and starts or stops numbered channels.
 */
using System;
using Rennodex.Panel.Common;

namespace Rennodex.GCEmulator.VirtualChromatograph
{
    interface ISignalChannel : IDisposable
    {
        int StartChannel { get; }

        void AddParam(Param param);
        bool RemoveParam(Param param);

        void Start(int channel);
        void Stop(int channel);
    }
}
