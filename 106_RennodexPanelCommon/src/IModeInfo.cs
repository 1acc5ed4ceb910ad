/*
 * Gives the analysis time for a channel.
 */
namespace Rennodex.Panel.Common
{
    public interface IModeInfo
    {
        double GetAnalysisTime(int channel);
    }
}
