/*
 * Severity levels for sampler log entries, from Debug up to Fatal.
 */
namespace Rennodex.VirtualChromatograph.Rennodex.LiquidAutoSampler
{
    public enum SamplerLogType
    {
        Debug,
        Info,
        Warning,
        Error,
        Fatal
    }
}
