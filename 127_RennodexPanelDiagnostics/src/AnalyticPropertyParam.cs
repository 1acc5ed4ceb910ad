using System.Xml.Serialization;
using Rennodex.DataManager.Analytic;
using Rennodex.DataManager.Analytic.Wrappers;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Diagnostics;

/// <summary>
/// Диагностический контроль свойства хроматограммы.
/// Путь к значению - выражение: <see cref="Chromatogram"/> -> <see cref="PropertyWrapper"/>.
/// Произвольный объект проверять нельзя, нужно то что можно получить через обертку.
/// </summary>
public class AnalyticPropertyParam : AnalyticChromatogramParam
{
    public const string ID = "ChromatogramPropertyDiagnosticParam";

    // Идентификатор типа параметра
    public override string Id => ID;
    // Представление параметра
    public override string Name => "Свойство хроматограммы";

    /// <summary>
    /// Путь к значению - выражение, например Passport.sampling_place_number
    /// </summary>
    [XmlIgnore]
    public string ValuePath { get; set; }
    [XmlElement(nameof(ValuePath))]
    public string ValuePathStore
    {
        // The path goes to XML through the escape and unescape helpers, so it survives a save and
        // reload unchanged.
        get => Serializer.EscapeXmlNulls ( ValuePath );
        set => ValuePath = Serializer.UnescapeXmlNulls ( value );
    }

    /// <summary>
    /// Фильтр по точке пробоотбора
    /// </summary>
    public string SamplingPlaceFilter { get; set; }

    protected override bool? GetIsError ( Chromatogram chromatogram )
    {
        // Without a path there is nothing to check, so the value and the error are cleared.
        if ( string.IsNullOrEmpty ( ValuePath ) )
        {
            SetCurrent ();
            return false;
        }
        // The sampling place is compared ignoring case. A chromatogram from another place returns
        // null, which keeps the last result and value, so the check only follows its own point.
        if ( !string.IsNullOrEmpty ( SamplingPlaceFilter ) )
        {
            if ( !string.Equals ( chromatogram.Passport?.sampling_place, SamplingPlaceFilter, System.StringComparison.InvariantCultureIgnoreCase ) )
                return null;
        }

        var wrapper = new ChromatogramWrapper ( null, "Chromatogram", chromatogram );
        // The path is resolved on the wrapper with "Chromatogram" as its root name, for example
        // Passport.sampling_place_number.
        var property = wrapper [ValuePath];
        // A property that does not resolve gives null, which becomes NaN and raises no error.
        var value = SetCurrentRaw ( property?.Value );
        return OutOfRange ( value );
    }
}
