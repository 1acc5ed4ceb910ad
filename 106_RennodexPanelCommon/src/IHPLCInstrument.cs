/*
 * Combines four inherited interfaces into one contract and adds a parameterless, void StandBy
 * operation.
 */
using System;

namespace Rennodex.Panel.Common
{
    public interface IHPLCInstrument : ILicenseDependentInstrument, IInstrument, IDisposable, IDiagnosticLogSupport
    {
        void StandBy();
    }
}
