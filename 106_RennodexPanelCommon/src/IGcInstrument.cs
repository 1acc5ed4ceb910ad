/*
 * GC instrument that adds cooling, ignition and column names per start channel.
 */
using System;

namespace Rennodex.Panel.Common
{
    public interface IGcInstrument : IInstrument, IDisposable, IDiagnosticLogSupport
    {        
        void Cooling();
        void Ignition();
        string GetColumnName(int startChannel);        
    }
}
