/*
 * Extends monitor signal data with a run id and an end-of-data flag, both notifying through
 * SetProperty.
 */
namespace Rennodex.Panel.Instrument.Aggregator.SpaceCcds.Model
{
  public class XYSignalData : MonitorSignalData
  {
    private string _runId;
    public const string RunIDPropertyName = "RunID";

    public string RunID
    {
      get => _runId;
      set => SetProperty(ref _runId, value, "RunID");
    }

    /// <summary>
    /// Starts false.
    /// </summary>
    private bool _endOfData;
    public const string EndOfDataPropertyName = "EndOfData";

    public bool EndOfData
    {
      get => _endOfData;
      set => SetProperty(ref _endOfData, value, "EndOfData");
    }
  }
}
