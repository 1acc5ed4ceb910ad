/*
 * Diagnostic traffic events for received and sent data, given both as raw byte segments and as
 * text. Each event passes the source object first.
 */
using System;

namespace Rennodex.Panel.Common
{
    public interface IDiagnosticLogSupport
    {
        event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataRx;
        event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataTx;

        event Action<IDiagnosticLogSupport, string> DiagDataTextRx;
        event Action<IDiagnosticLogSupport, string> DiagDataTextTx;
    }
}
