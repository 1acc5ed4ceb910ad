/*
 * Multi-start instrument that reports stops, stage times and analysis times per start channel. The
 * analysis time can be set, read back from the instrument or from mode XML, and a change in the
 * number of start channels is announced.
 */
using System;
using Rennodex.Panel.Common.Primitives;

namespace Rennodex.Panel.Common
{
    public interface IMultipleStopSource : IMultipleStartInstrument
    {
        TimeSpan[] Time { get; }
        event Action<int, TimeSpan> StageTimeChanged;
        event Action<IInstrument, int, double> AnalysisTimeChanged;
        event InstrumentMultiStartEventHandler Stopped;
        event InstrumentMultiStartEventHandler SequenceStopped;
        void SetAnalysisTime(int startChannel, double time);
        double GetAnalysisTime(int startChannel);
        double GetModeAnalysisTime(string modeXml, int startChannel);
        int StartChannelsCount { get; }
        event Action<IMultipleStopSource> StartChannelsCountChanged;
    }
}
