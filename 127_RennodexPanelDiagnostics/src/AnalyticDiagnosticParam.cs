using System;
using System.Globalization;
using System.Xml.Serialization;
using Rennodex.Panel.Analysing;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Diagnostics;

/// <summary>
/// Базовый класс аналитического диагностического параметра - проверка хроматограммы/отчета.
/// Ошибки диагностируются на базе соответствующего файла аналитики
/// (хроматограммы или отчета) как выход его значения за пределы Min-Max.
/// </summary>
[XmlInclude ( typeof (AnalyticSignalParam) )]
[XmlInclude ( typeof (AnalyticNoiseControlParam) )]
[XmlInclude ( typeof (AnalyticComponentParam) )]
[XmlInclude ( typeof (AnalyticPropertyParam) )]
[XmlInclude ( typeof (AnalyticReportParam) )]
public abstract class AnalyticDiagnosticParam
{
    /// <summary>
    /// Бит выходного слова диагностической ошибки, выставляемый параметром
    /// </summary>
    public Bits Bit { get; set; } = Bits.B00;
    /// <summary>
    /// Параметр включен в диагностику
    /// </summary>
    public bool IsActive { get; set; } = true;

    // Идентификатор типа параметра
    [XmlIgnore]
    public abstract string Id { get; }
    // Представление параметра
    [XmlIgnore]
    public abstract string Name { get; }

    /// <summary>
    /// Проверка диагностического параметра с сохранением текущего значения.
    /// Null - текущей информации о проверке нет, последняя диагностика сохраняется.
    /// </summary>
    protected abstract bool? GetIsError ();

    /// <summary>
    /// Нижняя граница диапазона
    /// </summary>
    public double Min { get; set; }
    /// <summary>
    /// Верхняя граница диапазона
    /// </summary>
    public double Max { get; set; }

    /// <summary>
    /// Параметр по результатам последней проверки вызывает диагностику т.е.
    /// значение вышло за пределы и параметр активен.
    /// Для значений смотрите <see cref="CurrentValue"/> или <see cref="CurrentText"/>.
    /// </summary>
    [XmlIgnore]
    public bool IsError { get; private set; }
    /// <summary>
    /// Текущее рассчитанное значение проверки.
    /// </summary>
    [XmlIgnore]
    public double? CurrentValue { get; private set; }
    /// <summary>
    /// В случае использования диапазона, тогда в <see cref="CurrentValue"/> устанавливается минимальное а сюда максимальное значение, иначе пусто.
    /// </summary>
    [XmlIgnore]
    public double? CurrentValueTo { get; private set; }
    /// <summary>
    /// Текущее состояние значения, распознать не удалось, вывести как есть.
    /// </summary>
    [XmlIgnore]
    public string CurrentText { get; private set; }
    /// <summary>
    /// Сохранить текущее обработанное значение.
    /// </summary>
    /// <param name="value">преобразованное значение, NaN не сохраняется</param>
    /// <param name="to">опционально, в случае диапазона в <see cref="CurrentValue"/> кладут
    /// минимальное значение а сюда максимальное.</param>
    /// <param name="text">значение, которое не удалось преобразовать в число</param>
    protected void SetCurrent ( double? value = null, double? to = null, string text = null )
    {
        // NaN is stored as null, so "no value" looks the same whether it came as null or NaN.
        CurrentValue = value == null || double.IsNaN ( value.Value ) ? null : value;
        CurrentValueTo = to == null || double.IsNaN ( to.Value ) ? null : to;
        CurrentText = text;
    }

    /// <summary>
    /// Записать текущее значение из внешнего источника: число в <see cref="CurrentValue"/>,
    /// нераспознанное значение - в <see cref="CurrentText"/>.
    /// </summary>
    protected double SetCurrentRaw ( object raw )
    {
        // Returns the converted number, and NaN when the value is not a number. OutOfRange then
        // yields false for it.
        var converted = ToDouble ( raw );

        // Text is kept only for a non-null value that is not a double and did not convert. A
        // double NaN or a null leaves both value and text empty.
        if ( double.IsNaN ( converted ) && raw != null && raw is not double )
        {
            var text = Convert.ToString ( raw, CultureInfo.InvariantCulture );
            SetCurrent ( text: text );
        }
        else
        {
            SetCurrent ( converted );
        }

        return converted;
    }

    /// <summary>
    /// Вычислить и обработать состояние текущей диагностики
    /// </summary>
    public void Process ()
    {
        // получить состояние
        if ( GetIsError () is { } r )
            _lastError = r;

        // только активные и выходящие за границы параметры оказывают влияние
        IsError = IsActive && _lastError;
    }

    private bool _lastError;

    /// <summary>
    /// Проверить выход значения за пределы Min-Max, NaN не выходит за пределы -
    /// в этом случае проверка не может быть выполнена.
    /// </summary>
    protected bool OutOfRange ( double value ) => !double.IsNaN ( value ) && ( value < Min || value > Max );

    /// <summary>
    /// Преобразовать сырое значение параметра аналитики к числу
    /// </summary>
    protected static double ToDouble ( object value )
    {
        // Any value that cannot be read as a number becomes NaN. It never throws, so one bad field
        // cannot break Update.
        switch ( value )
        {
            case null:
                return double.NaN;
            // A flag is checked as 1 or 0, so Min 0 and Max 0 raise the error while it is set.
            case bool b:
                return b ? 1 : 0;
            // A DateTime is compared as an OLE Automation day count, so Min and Max must be given
            // in the same units.
            case DateTime dt:
                return dt.ToOADate ();
            case string s:
                // Invariant culture only, so "1,5" does not parse and gives NaN.
                return double.TryParse ( s,
                           NumberStyles.Float, CultureInfo.InvariantCulture, out var d )
                    ? d
                    : double.NaN;
            case IConvertible convertible:
                try
                {
                    return convertible.ToDouble ( CultureInfo.InvariantCulture );
                }
                catch
                {
                    return double.NaN;
                }
            default:
                return double.NaN;
        }
    }
}
