using System;
using System.Linq;
using System.Threading.Tasks;
using Rennodex.Converter.Logger;
using Rennodex.DataManager.Analytic.Report;
using Rennodex.ModBusServer.Model.Proxy;

namespace Rennodex.Panel3.Helpers;

/// <summary>
/// Результаты расчёта проекта для выбора значения отчёта: каждый параметр со своим путём,
/// именем и значениями (по одному на хроматограмму проекта).
/// </summary>
public static class ReportSampleHelper
{
    /// <summary>Пустой список, если проект не задан или результаты не получены.</summary>
    public static async Task<ReportPropertyProxy[]> GetReportProperties(string project)
    {
        if (string.IsNullOrEmpty(project))
            return Array.Empty<ReportPropertyProxy>();
        try
        {
            var results = await ReportDataManager.Instance.Load(project);
            if (results == null)
                return Array.Empty<ReportPropertyProxy>();
            return ReportDataManager.EnumerateLeaves(results)
                .Select(leaf => new ReportPropertyProxy { Path = leaf.Path, Name = leaf.Name, Value = leaf.Value, Values = leaf.Values })
                .ToArray();
        }
        catch (Exception ex)
        {
            EventsLogger.Error(typeof(ReportSampleHelper), ex);
            return Array.Empty<ReportPropertyProxy>();
        }
    }
}
