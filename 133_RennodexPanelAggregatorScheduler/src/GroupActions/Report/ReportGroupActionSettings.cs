/*
 * JSON-serialized settings of the group report action; its Report id picks the report to build.
 */
namespace Rennodex.Panel.Aggregator.Scheduler.GroupActions.Report
{
  public class ReportGroupActionSettings
  {
    public string Project { get; set; }
    public int Method { get; set; }
    public int Report { get; set; }
  }
}
