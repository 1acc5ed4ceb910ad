using System;
using System.Linq;
using Analytic4.Model;
using Rennodex.DataManager.Analytic;
using Rennodex.ModBusServer.Model.Analytic.Component;

namespace Rennodex.Panel.Diagnostics;

/// <summary>
/// Диагностический контроль сигнала по диагностическому каналу.
/// По образцам канала за выделенный временной диапазон вычисляется минимум и максимум,
/// которые сравниваются с Min-Max параметра.
/// </summary>
public class AnalyticSignalParam : AnalyticChannelParam
{
    public const string ID = "SignalDiagnosticParam";

    // Идентификатор типа параметра
    public override string Id => ID;
    // Представление параметра
    public override string Name => "Диагностический канал";
    protected override bool? GetIsError ( Chromatogram chromatogram )
    {
        var channel = GetChannel ( chromatogram );
        var samples = GetSamples ( channel );

        // выделить требуемый временной диапазон в индексах образцов
        var index1 = Math.Max ( Math.Min ( TimeToIndex ( channel, TimeMin ), samples.Length ), 0 );
        // Both indices are clamped to 0..Length, and their order does not matter, so TimeMin
        // greater than TimeMax still selects the same span.
        var index2 = Math.Max ( Math.Min ( TimeToIndex ( channel, TimeMax ), samples.Length ), 0 );
        var window = samples.Skip ( Math.Min ( index1, index2 ) ).Take ( Math.Abs ( index2 - index1 ) ).ToArray ();

        // An empty span, from equal times or a missing channel, clears the value and clears the
        // error.
        if ( window.Length < 1 )
        {
            SetCurrent ();
            return false;
        }

        var min = window.Min ();
        var max = window.Max ();

        // Both ends of the span are shown, and either one crossing its limit is an error.
        SetCurrent ( min, max );
        return max > Max || min < Min;
    }
}
