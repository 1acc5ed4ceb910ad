/*
 * One object plays every role a peripheral plugin talks to, since Channel, Master and Storage all
 * return itself. StartAnalysis records the start channel and answers with StartResult, and
 * GetStage asks the Stage delegate. Storage is an in-memory dictionary whose Save only raises
 * Saving.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Tests.Periphery;

/// <summary>
/// Loopback at the plugins' boundary: the panel side (start channels, storage) and a link whose
/// sent bytes are recorded and whose answers the test feeds back in.
/// </summary>
internal class FakePeripheralCommunication : IPeripheralCommunication, IPeripheralMaster, IPeripheralChannel, IPeripheralStorage
{
    private readonly Dictionary<string, string> _storage = new();

    public IPeripheralChannel Channel => this;
    public IPeripheralMaster Master => this;

    // master
    public List<int> StartedChannels { get; } = new();
    public bool StartResult { get; set; } = true;
    /// <summary>
    /// By default every channel reports stage 0.
    /// </summary>
    public Func<int, int> Stage { get; set; } = _ => 0;

    public IPeripheralStorage Storage => this;
    public IPeripheralSchedulerControl Scheduler => null;
    public bool StartAnalysis(int startChannel, IPeripheralDevice device)
    {
        StartedChannels.Add(startChannel);
        return StartResult;
    }
    public bool GetIsGcConnected() => true;
    public int GetStage(int startChannel) => Stage(startChannel);
    public double GetStageTime(int startChannel) => 0;
    public double GetAnalysisTime(int startChannel) => 0;
    public void SetSuperReady(int startChannel, int val) { }
    public int GetDeviceNumber(IPeripheralDevice device) => 1;

    // channel
    public List<byte[]> Sent { get; } = new();
    public Func<byte[], byte[]> Answer { get; set; }
    public string Name => "loopback";
    public bool IsConnected { get; set; } = true;
    public IPeripheralPlugin Owner => null;
    public event Action<byte[]> DataReceived;
    public event Action<IPeripheralChannel, bool> ConnectedStateChanged;
    /// <summary>
    /// Records each sent frame. If Answer is set and returns bytes, DataReceived is raised with
    /// them inside this call, so the plugin sees its reply before SendData returns.
    /// </summary>
    public void SendData(byte[] data)
    {
        Sent.Add(data);
        var answer = Answer?.Invoke(data);
        if (answer != null)
            DataReceived?.Invoke(answer);
    }
    /// <summary>
    /// Feeds bytes to the plugin as if the device had sent them unprompted.
    /// </summary>
    public void Receive(byte[] data) => DataReceived?.Invoke(data);
    public void SetConnected(bool connected)
    {
        IsConnected = connected;
        // The event fires on every call, even when the state does not change.
        ConnectedStateChanged?.Invoke(this, connected);
    }
    public int GetInletsCount() => 1;
    public int GetStartChannelsCount() => 1;
    public void Reset() { }

    // storage
    public string this[string key]
    {
        // A missing key reads as null instead of throwing.
        get => _storage.TryGetValue(key, out var v) ? v : null;
        set => _storage[key] = value;
    }
    /// <summary>
    /// Builds a new list of pairs on each read.
    /// </summary>
    public List<SerializableKeyValuePair<string, string>> Items =>
        _storage.Select(p => new SerializableKeyValuePair<string, string>(p.Key, p.Value)).ToList();
    public event Action<IPeripheralStorage> Saving;
    public void Save() => Saving?.Invoke(this);
}
