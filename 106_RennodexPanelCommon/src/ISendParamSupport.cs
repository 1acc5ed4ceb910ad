/*
 * Sends a Param together with a type number obtained from a callback.
 */
using System;

namespace Rennodex.Panel.Common 
{
    public interface ISendParamSupport : IInstrument, IDisposable, IDiagnosticLogSupport
    {
        void SendParam(Param param, Func<int> paramTypeGetter);
    }
}
