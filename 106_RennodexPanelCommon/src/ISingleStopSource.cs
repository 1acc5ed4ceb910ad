/*
 * Single-start instrument that reports stops and stage time, and gets or sets the analysis time.
 */
using System;
using Rennodex.Panel.Common.Primitives;

namespace Rennodex.Panel.Common
{
    public interface ISingleStopSource : ISingleStartInstrument
    {
        TimeSpan InstrumentTime { get; }
        event Action<TimeSpan> StageTimeChanged;
        event Action<IInstrument> Stopped;
        void SetAnalysisTime(double time);
        double GetAnalysisTime();
    }
}
