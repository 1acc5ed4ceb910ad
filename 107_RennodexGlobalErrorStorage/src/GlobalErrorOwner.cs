namespace Rennodex.GlobalError.Storage
{
    /// <summary>
    /// Which register of a bus a writer owns. The panel's own diagnostics (Self) write the Panel
    /// register, analytic diagnostics (Diagnostic) the Analytic register and the analog
    /// transmitter's digital inputs (CommonGlobalError) the AnalogTransmitter register.
    /// </summary>
    public enum GlobalErrorOwner
    {
        Panel,
        Analytic,
        AnalogTransmitter,
        Self = Panel,
        Diagnostic = Analytic,
        CommonGlobalError = AnalogTransmitter
    }
}
