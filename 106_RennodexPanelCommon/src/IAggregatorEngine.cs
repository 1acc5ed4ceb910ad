/*
 * Disposable engine that drives runs by start channel. RunMethod returns a CountdownEvent, which
 * becomes set once its count reaches zero.
 */
using System;
using System.Threading;

namespace Rennodex.Panel.Common
{
    public interface IAggregatorEngine : IDisposable
    {
        CountdownEvent RunMethod(int startChannel);
        void RunConfig();

        void Start(int startChannel);
        void Stop(int startChannel);
        void Cooling();
        void Ignition();

        Param GetParam(ParamId paramId);
    }
}
