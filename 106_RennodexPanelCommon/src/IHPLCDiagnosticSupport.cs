namespace Rennodex.Panel.Common
{
    /// <summary>
    /// A liquid chromatograph module with a self-diagnosis.
    /// </summary>
    public interface IHPLCDiagnosticSupport
    {
        void Diagnostic();
    }
}
