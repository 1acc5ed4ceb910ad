/*
 * Scheduler group action that, on completion, sends the active analysis tasks' chromatograms to a
 * remote calculation client for a grouped report. The last active task's chromatogram is processed
 * by its method, and the other tasks' chromatograms are passed along with it. Run only returns the
 * instance, so the work happens in ConfirmCompletion. That method returns Success even when the
 * remote call fails; the failure is only logged. Settings go to and from JSON, and unreadable JSON
 * falls back to default settings.
 */
using System.Linq;
using System.Text.Json;
using System.Xml.Serialization;

using Analytic4.DBClient;

using Rennodex.Converter.Logger;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Aggregator.Scheduler.Properties;
using Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;


namespace Rennodex.Panel.Aggregator.Scheduler.GroupActions.Report
{
  using System;
  using System.Drawing;
  using System.Web;

  public class ReportGroupAction : SchedulerGroupAction
  {
    private ReportGroupActionSettings _settings = new ReportGroupActionSettings();

    public override uint ColorId { get; }
    public override string Name => "Групповой отчёт";

    public override string Icon => Resources.ResourceManager.GetSvg("ReportIcon");

    public override string DisabledIcon => Resources.ResourceManager.GetSvg("ReportIcon");

    public override string Id => "Rennodex.Panel.Aggregator.Scheduler.GroupActions.Report";

    public override SchedulerGroupAction CreateInstance()
    {
      return new ReportGroupAction();
    }

    public override SchedulerGroupAction Run()
    {
      return this;
    }

    public override SchedulerGropActionCalcResult ConfirmCompletion()
    {
      SchedulerGropActionCalcResult result = new() { ExecutionResult = SchedulerGroupActionResult.Success };

      // Only active analysis tasks count, kept in the order they have in Tasks.
      AnalysisTask[] analyses = Tasks.OfType<AnalysisTask>().Where(t => t.IsActive).ToArray();

      // With no active analysis, Success is returned without contacting the client.
      if (analyses.Length < 1) return result;

      // Reads the first sample info of each task, so every active task needs at least one, or
      // indexing throws.
      int[] plotIDs = analyses.Select(t => t.SampleInfos[0].ChromatogramId).ToArray();

      var _calcClient = new A4CalcClient();
      _calcClient.SetSetupHeaders(AuthClientWrappers.Instance[ChromatogramUploader.AuthUrl].FillHeaders);
      _calcClient.SetupUrl(ChromatogramUploader.ReportUrl);

      // The last task is the target. For example, plotIDs [10, 11, 12] process chromatogram 12
      // with [10, 11] as the other plots.
      var lastSampleInfo = analyses[^1].SampleInfos[0];
      // A non-null DynamicMethod takes precedence over Method. Text that is not an integer gives
      // -1.
      int methodID = int.TryParse(lastSampleInfo.DynamicMethod ?? lastSampleInfo.Method, out int value) ? value : -1;

      var resp = _calcClient.ProcessByMethod(lastSampleInfo.Project, lastSampleInfo.ChromatogramId, plotIDs.Take(plotIDs.Length - 1).ToArray(), methodID, _settings.Report, "ru");
      // A failed request is logged as a warning and, when a SchedulerManager ancestor exists,
      // written to its log.
      if (resp.HasException)
      {
        EventsLogger.Warning(this,
          $"Обработка хроматограммы {lastSampleInfo.ChromatogramId} проекта {lastSampleInfo.Project} по методу {methodID} для отчёта {_settings.Report} прошла неудачно: {Panel.Instrument.Aggregator.Helpers.RequestLog.Describe(resp)}");
        Parent.GetParent<SchedulerManager>()?.Log.NewMessage("{0} not completed. Error: {1}", Name, resp.ResponceString);
      }

      return result;
    }

    public override void LoadFromJsonString(string json)
    {
      try
      {
        _settings = Serializer.JsonDeserializeFromString<ReportGroupActionSettings>(json);
      }
      catch (Exception e)
      {
        EventsLogger.Error(this, e, "{CE2FED2D-B6DA-46FB-93B0-0CD923376826}");
        // Any deserialization error leaves fresh default settings, so the action still works.
        _settings = new ReportGroupActionSettings();
      }
    }

    public override string SaveToJsonString()
    {
      return Serializer.JsonSerializeToString(_settings);
    }
  }
}
