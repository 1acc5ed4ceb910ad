using Analytic4.Model;
using Rennodex.DataManager.Analytic;
using Rennodex.ModBusServer.Model.Analytic.Component;

namespace Rennodex.Panel.Diagnostics;

/// <summary>
/// Диагностический параметр, основанный на хроматограмме
/// </summary>
public abstract class AnalyticChromatogramParam : AnalyticDiagnosticParam
{
    /// <summary>
    /// Проверка диагностического параметра с сохранением текущего значения, chromatogram - найденная хроматограмма проекта
    /// </summary>
    protected abstract bool? GetIsError ( Chromatogram chromatogram );

    /// <summary>
    /// Проект на который указывает данный диагностический бит
    /// </summary>
    public string Project { get; set; }

    /// <summary>
    /// With no project, or no chromatogram for it yet, the value is cleared. False is returned
    /// rather than null, so any earlier error is reset, not kept.
    /// </summary>
    protected override bool? GetIsError ()
    {
        var chromatogram = string.IsNullOrEmpty ( Project ) ? null : AnalyticDataManager.Instance [Project];

        if ( chromatogram == null )
        {
            SetCurrent ();
            return false;
        }

        return GetIsError ( chromatogram );
    }
}
