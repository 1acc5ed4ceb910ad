using System.Xml.Serialization;
using Rennodex.DataManager.Analytic.Report;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Diagnostics;

/// <summary>
/// Диагностический контроль результата по отчету.
/// Значение берется по пути у результата отчета.
/// Фильтр (путь и значение) задает условие поиска значения - для компонента, газа и типа результата.
/// </summary>
public class AnalyticReportParam : AnalyticDiagnosticParam
{
    public const string ID = "ReportDiagnosticParam";

    // Идентификатор типа параметра
    public override string Id => ID;
    // Представление параметра
    public override string Name => "Результат расчёта";

    /// <summary>
    /// Проект на который указывает данный диагностический бит
    /// </summary>
    public string Project { get; set; }

    /// <summary>
    /// Путь к значению - например .price.pargroup_name.value
    /// </summary>
    [XmlIgnore]
    public string ValuePath { get; set; }
    [XmlElement(nameof(ValuePath))]
    public string ValuePathStore
    {
        // Paths are escaped the same way as in the chromatogram property check, to keep the stored
        // XML readable on reload.
        get => Serializer.EscapeXmlNulls ( ValuePath );
        set => ValuePath = Serializer.UnescapeXmlNulls ( value );
    }
    /// <summary>
    /// Наименование проверяемого результата
    /// </summary>
    public string ValueName { get; set; }

    /// <summary>
    /// Номер вхождения искомого значения в фильтрованный расчет
    /// </summary>
    public int Occurrence { get; set; } = 1;
    /// <summary>
    /// Путь к свойству расчета по которому производится фильтрация
    /// </summary>
    [XmlIgnore]
    public string FilterPath { get; set; }
    [XmlElement(nameof(FilterPath))]
    public string FilterPathStore
    {
        get => Serializer.EscapeXmlNulls ( FilterPath );
        set => FilterPath = Serializer.UnescapeXmlNulls ( value );
    }
    /// <summary>
    /// Наименование фильтра
    /// </summary>
    public string FilterName { get; set; }
    /// <summary>
    /// Значение свойства расчета по которому производится фильтрация - компонент, газ, тип результата...
    /// </summary>
    public string FilterValue { get; set; }

    protected override bool? GetIsError ()
    {
        // Project and value path are both required. Without them the value and the error are
        // cleared, not kept.
        if ( string.IsNullOrEmpty ( Project ) || string.IsNullOrEmpty ( ValuePath ) )
        {
            SetCurrent ();
            return false;
        }

        // No result yet, or no match for the filter and occurrence, returns null. The last
        // diagnosis and the shown value are then kept until a new result comes in.
        if ( !ReportDataManager.Instance.TryGetValue ( Project, ValuePath, Occurrence, FilterPath, FilterValue, out var value ) )
        {
            return null;
        }

        // A value that does not convert is shown as text and is never an error.
        return OutOfRange ( SetCurrentRaw ( value ) );
    }
}
