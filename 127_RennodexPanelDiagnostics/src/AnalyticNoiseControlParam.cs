using Analytic4.Model;
using Rennodex.DataManager.Analytic;
using Rennodex.ModBusServer.Model.Analytic.Component;

namespace Rennodex.Panel.Diagnostics;

/// <summary>
/// Диагностический контроль шума по диагностическому каналу (<see cref="AnalyticNoise"/>):
/// максимальный размах отклонений от линейной аппроксимации по скользящим окнам,
/// с медианной фильтрацией +-1 образец.
/// </summary>
public class AnalyticNoiseControlParam : AnalyticChannelParam
{
    public const string ID = "NoiseControlDiagnosticParam";

    // Идентификатор типа параметра
    public override string Id => ID;
    // Представление параметра
    public override string Name => "Контроль шума";
    protected override bool? GetIsError ( Chromatogram chromatogram )
    {
        var channel = GetChannel ( chromatogram );
        var samples = GetSamples ( channel );

        // A missing channel or no samples clears the value and the error.
        if ( samples.Length < 1 )
        {
            SetCurrent ();
            return false;
        }

        // A TimeMax index of 0 or less means "to the end", so TimeMax 0 checks the whole record.
        // Frequency is passed without the ×60 used for indices.
        var noise = AnalyticNoise.Calculate ( samples,
            TimeToIndex ( channel, TimeMin ),
            TimeToIndex ( channel, TimeMax ),
            channel.samples_info?.frequency ?? 0 );

        SetCurrent ( noise );
        // NaN noise, from a span that is too short, is never an error.
        return OutOfRange ( noise );
    }
}
