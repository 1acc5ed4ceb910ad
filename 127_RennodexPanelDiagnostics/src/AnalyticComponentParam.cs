using System.Linq;
using Analytic4.Model;
using Rennodex.DataManager.Analytic;
using Rennodex.ModBusServer.Model.Analytic.Component;

namespace Rennodex.Panel.Diagnostics;

/// <summary>
/// Диагностический контроль компонента по хроматограмме.
/// Находит компонент по имени и берет его значение по выбранной категории.
/// </summary>
public class AnalyticComponentParam : AnalyticChromatogramParam
{
    public const string ID = "ComponentDiagnosticParam";

    // Идентификатор типа параметра
    public override string Id => ID;
    // Представление параметра
    public override string Name => "Компонент";

    /// <summary>
    /// Имя компонента
    /// </summary>
    public string ComponentName { get; set; }
    /// <summary>
    /// Категория значения
    /// </summary>
    public ComponentParamValueCategory ValueCategory { get; set; }

    protected override bool? GetIsError ( Chromatogram chromatogram )
    {
        // Every component with this exact, case-sensitive name is passed on. No match gives an
        // empty array.
        var component = chromatogram.Components.Where ( p => string.Equals ( ComponentName, p.Name ) ).ToArray ();
        var value = ModBusChromatogramComponentParam.GetValue ( component, ValueCategory );
        SetCurrent ( value );

        // The value comes from an external helper. If it is NaN, no error is raised.
        return OutOfRange ( value );
    }
}
