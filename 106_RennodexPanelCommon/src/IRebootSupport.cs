/*
 * Instrument that can be rebooted.
 */
using System;

namespace Rennodex.Panel.Common
{
    public interface IRebootSupport : IInstrument, IDisposable, IDiagnosticLogSupport
    {
        void Reboot();
    }
}
