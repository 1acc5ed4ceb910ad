/*
 * An instrument's data channel and its acquisition parameters. DataReceived carries double[]
 * samples whatever DataFormat says, and Owner links the channel back to its IInstrument.
 */
using System;

namespace Rennodex.Panel.Common
{
    public interface IChannelParameters    
    {
        double Frequency { get; }
        double StartTime { get; }
        double StartScan { get; }
        double EndScan { get; }
        int CountPerScan { get; }
    }

    public interface IChannel
    {
        string Id { get; }
        string Group { get; }
        IInstrument Owner { get; }
        string Name { get; }

        bool IsIntegrable { get; }
        ChannelDataFormat DataFormat { get; }

        IChannelParameters Parameters { get; }

        event Action<double[]> DataReceived;
    }
}
