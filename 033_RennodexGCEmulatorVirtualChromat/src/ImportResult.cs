/*
 * Outcomes of an import: done, no connection, or no parameters.
 */
namespace Rennodex.GCEmulator.VirtualChromatograph
{
    public enum ImportResult
    {
        Done,
        NoConnection,
        NoParams
    }
}
