/*
 * Instrument with a settable IsLocked flag.
 */
using System;

namespace Rennodex.Panel.Common
{
    public interface ILicenseDependentInstrument : IInstrument, IDisposable, IDiagnosticLogSupport
    {
        bool IsLocked { get; set; }
    }
}
