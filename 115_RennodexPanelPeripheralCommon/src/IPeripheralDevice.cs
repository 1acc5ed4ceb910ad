namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// A periphery device (autosampler, evaporator...) as the scheduler drives it: it turns the
/// settings of an analysis into stages and executes them one by one.
/// </summary>
public interface IPeripheralDevice : System.IDisposable
{
    string Id { get; }

    string Name { get; }

    IPeripheralCommunication Communication { get; }

    IEnumerable<IPanelStage> GetStages(IPeripheralSettings settings);

    PeripheralStageExecutionResult Execute(IPanelStage stage);

    /// <summary>
    /// Tells the device about an event of the chromatograph on a start channel.
    /// </summary>
    void InformEvent(GCEvents ev, int startChannel);

    void Start();

    void Stop();

    void Pause();

    void Resume();

    /// <summary>
    /// A message of the device: sender, whether it is an error, text.
    /// </summary>
    event Action<IPeripheralDevice, bool, string> OnMessage;
}
