/*
 * Gets an instrument's analysis time from whichever handler subscribes to OnGetAnalysisTime, or 0
 * when no handler is attached.
 */
namespace Rennodex.Panel.Common.Helpers;

public static class AnalysisTimeHelper
{
    public static event Func<IInstrument, double> OnGetAnalysisTime;

    public static double GetAnalysisTime(IInstrument instrument)
    {
        // If several handlers subscribe, only the return value of the last one comes back.
        return OnGetAnalysisTime?.Invoke(instrument) ?? 0d;
    }
}
