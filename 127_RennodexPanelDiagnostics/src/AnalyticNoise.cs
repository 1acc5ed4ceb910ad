using System;
using System.Linq;

namespace Rennodex.Panel.Diagnostics;

/// <summary>
/// Расчёт шума на значениях канала
/// </summary>
public static class AnalyticNoise
{
    /// <summary>
    /// Ширина окна, в которое попадает максимальный размах, в периодах частоты оцифровки
    /// </summary>
    private const int NoiseWindowWidth = 20;

    /// <summary>
    /// Вычислить шум в диапазоне индексов <paramref name="beginIndex"/>-<paramref name="endIndex"/>,
    /// частота оцифровки <paramref name="frequency"/>.
    /// endIndex &lt;= 0 - до конца.
    /// </summary>
    public static double Calculate ( double[] samples, int beginIndex, int endIndex, double frequency )
    {
        if ( samples == null || samples.Length == 0 )
            return double.NaN;

        var begin = Math.Max ( beginIndex, 0 );
        // When endIndex is 0 or less, the end is set to the last index. Because the span excludes
        // its end, the very last sample is left out.
        var end = endIndex <= 0 ? samples.Length - 1 : Math.Min ( endIndex, samples.Length );

        if ( begin > end )
            return double.NaN;

        // The span is half-open, begin..end-1. Equal indices give an empty span and NaN.
        var y = new double[end - begin];

        if ( y.Length == 0 )
            return double.NaN;

        Array.Copy ( samples, begin, y, 0, y.Length );

        // медианный фильтр +-1 образец убирает спайки в 1 образец
        Median ( y, 1 );

        // окно, в которое попадает максимальный размах
        // отклонения считаются от линейной аппроксимации окна а не от среднего
        var width = Math.Max ( (int)Math.Round ( NoiseWindowWidth * frequency, MidpointRounding.AwayFromZero ), 1 );

        // A span shorter than the window is treated as a single window covering the whole span.
        if ( y.Length < width )
            width = y.Length;

        // окно скользит с шагом, равным частоте оцифровки
        var step = Math.Max ( (int)Math.Round ( frequency, MidpointRounding.AwayFromZero ), 1 );

        var result = double.NaN;
        var window = new double[width];

        for ( var index = 0; index <= y.Length - width; index += step )
        {
            Array.Copy ( y, index, window, 0, width );

            var noise = WindowNoise ( window );

            if ( double.IsNaN ( result ) || noise > result )
                result = noise;
        }

        return result;
    }

    /// <summary>
    /// Шум окна - максимальный размах отклонений от линейной аппроксимации
    /// </summary>
    private static double WindowNoise ( double[] window )
    {
        // размах значений окна
        var range = window.Max () - window.Min ();

        // вычитаем линию тренда k * x + b
        CalcLinear ( window, out var k, out var b );

        var dy = new double[window.Length];

        for ( var i = 0; i < window.Length; i++ )
            dy [i] = window [i] - ( k * i + b );

        var noise = dy.Max () - dy.Min ();

        // The smaller of the detrended and raw ranges is taken, so a poor fit can never inflate
        // the noise.
        return noise < range ? noise : range;
    }

    /// <summary>
    /// Медианный фильтр, полуширина <paramref name="halfWidth"/>, по месту
    /// </summary>
    private static void Median ( double[] samples, int halfWidth )
    {
        if ( halfWidth <= 0 || samples.Length == 0 )
            return;

        // Needs at least 2 × halfWidth + 1 samples. Shorter input is left unfiltered, and the
        // first and last halfWidth samples always stay as they are.
        var fragment = halfWidth * 2 + 1;

        if ( samples.Length < fragment )
            return;

        var temp = new double[fragment];
        // The sliding buffer holds original values. Filtered values written back into samples
        // never feed later medians.
        var result = samples.Take ( fragment ).ToArray ();

        for ( var i = 0; i <= samples.Length - fragment; i++ )
        {
            // Shift the buffer left and append the next original sample. The first pass shifts in
            // the same sample again, giving the window that starts at i.
            Array.Copy ( result, 1, result, 0, fragment - 1 );
            result [fragment - 1] = samples [i + fragment - 1];

            Array.Copy ( result, temp, fragment );
            Array.Sort ( temp );

            samples [i + halfWidth] = temp [halfWidth];
        }
    }

    /// <summary>
    /// Аппроксимация линейной функцией значений y =&gt; y = k * x + b
    /// </summary>
    private static void CalcLinear ( double[] y, out double k, out double b )
    {
        var n = y.Length;
        double xy = 0, x = 0, ysum = 0, x2 = 0;

        var constY = true;

        for ( var xi = 0; xi < n; xi++ )
        {
            var yi = y [xi];
            // When all values are equal, a zero slope is forced, so rounding cannot tilt the trend
            // line.
            constY &= Equals ( yi, y [0] );

            xy += xi * yi;
            x += xi;
            ysum += yi;
            x2 += xi * xi;
        }

        var denominator = n * x2 - x * x;

        // The denominator is zero only for n of 0 or 1. The line is then flat at the mean, or 0
        // for no samples.
        if ( Math.Abs ( denominator ) < double.Epsilon )
        {
            k = 0;
            b = n > 0 ? ysum / n : 0;
            return;
        }
        k = constY ? 0 : ( n * xy - x * ysum ) / denominator;
        b = ( ysum * x2 - x * xy ) / denominator;
    }
}
