using System.Linq;
using Analytic4.Model;
using Rennodex.DataManager.Analytic;
using Rennodex.ModBusServer.Model.Analytic.Component;

namespace Rennodex.Panel.Diagnostics;

/// <summary>
/// Диагностический параметр по записи диагностического канала
/// </summary>
public abstract class AnalyticChannelParam : AnalyticChromatogramParam
{
    /// <summary>
    /// Идентификатор диагностического канала.
    /// </summary>
    public string ChannelId { get; set; }
    /// <summary>
    /// Минимальное время диагностического канала
    /// </summary>
    public double TimeMin { get; set; }
    /// <summary>
    /// Максимальное время диагностического канала
    /// </summary>
    public double TimeMax { get; set; }

    protected A4Channel GetChannel ( Chromatogram chromatogram )
    {
        // The first channel with a matching original_id wins. A null ChannelId matches a channel
        // whose info or id is null.
        return chromatogram.Channels.FirstOrDefault ( ch => ch?.info?.original_id == ChannelId );
    }

    protected static double[] GetSamples ( A4Channel channel )
    {
        var samples = channel?.samples_data;
        // Missing samples give an empty array. A null sample counts as 0 and is not dropped, so it
        // can pull the minimum down.
        return samples == null ? [] : samples.Select ( d => d ?? 0 ).ToArray ();
    }

    /// <summary>
    /// Преобразовать время в индекс образца с учетом начала отсчета и частоты оцифровки
    /// </summary>
    protected static int TimeToIndex ( A4Channel channel, double time )
    {
        // Time is multiplied by frequency × 60. For frequency 10, start_time 0 and time 1.5, the
        // index is round(1.5 × 600) = 900.
        var info = channel?.samples_info;
        var frequency = (info?.frequency ?? 0) * 60;

        // With no or zero frequency every time maps to index 0. The signal window is then empty
        // and raises no error.
        if ( frequency <= 0 )
            return 0;

        return (int)System.Math.Round ( ( time - (info.start_time ?? 0) ) * frequency, System.MidpointRounding.AwayFromZero );
    }
}
