/*
 * Gives periphery devices a shared base. InformEvent turns the chromatograph's channel start and
 * stop into two virtual hooks, Logger opens the device's log on first use, and CreateParam makes a
 * panel parameter that is registered with the master when the master supports parameters. The rest
 * of the device contract is left abstract for each device to implement.
 */
using System.ComponentModel;
using Rennodex.Logger;
using Rennodex.Panel.Common;

namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Base of a periphery device: identity, the chromatograph's start/stop events turned into
/// OnStartAnalysis/OnStopAnalysis, its log, and the parameters it shows on the panel.
/// </summary>
public abstract class BasePeripheralDevice : ISettingsExportSupportDevice, INotifyPropertyChanged
{
    /// <summary>
    /// Filled on the first read of Logger and reused after that, so a later change of PluginId does
    /// not change the log source.
    /// </summary>
    private ILogWriter _logger;

    public string Id { get; protected set; }

    public string Name { get; protected set; }

    public string PluginId { get; protected set; }

    public IPeripheralCommunication Communication { get; protected set; }

    /// <summary>
    /// The device's log, one source per plugin.
    /// </summary>
    protected ILogWriter Logger => _logger ??= LogManager.GetLogWriter(PluginId ?? GetType().Name);

    public event Action<IPeripheralDevice, bool, string> OnMessage;

    public event Action<ISettingsExportSupportDevice, string> OnDataToUI;

    public event PropertyChangedEventHandler PropertyChanged;

    public abstract IEnumerable<IPanelStage> GetStages(IPeripheralSettings settings);

    public abstract PeripheralStageExecutionResult Execute(IPanelStage stage);

    public virtual void InformEvent(GCEvents ev, int startChannel)
    {
        // Other events, TransferMethodToGC among them, do nothing here unless a subclass overrides
        // this method.
        switch (ev)
        {
            case GCEvents.ChannelStart:
                OnStartAnalysis(startChannel);
                break;
            case GCEvents.ChannelStop:
                OnStopAnalysis(startChannel);
                break;
        }
    }

    protected virtual void OnStartAnalysis(int startChannel)
    {
    }

    protected virtual void OnStopAnalysis(int startChannel)
    {
    }

    public abstract void Start();

    public abstract void Stop();

    public abstract void Pause();

    public abstract void Resume();

    public abstract void Dispose();

    public abstract string GetSettings();

    public abstract void SetSettings(string settings);

    public abstract void DataFromUI(string data);

    public abstract bool SetExtraneousMethod(string data);

    public abstract string GetMethodByName(string name);

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// A parameter of this device shown on the panel (through the master when it hosts
    /// parameters, else kept by the device alone).
    /// </summary>
    protected Param CreateParam(string deviceName, string paramId, string name, ParamCategory category, int orderNumber)
    {
        // Communication and its Master must be set before this is called.
        var deviceNumber = Communication.Master.GetDeviceNumber(this);
        // Fills the display fields of whatever ParamInfo it is handed, so the master's AddParam
        // and the fallback below both get the same name, category, order and device name.
        Param Factory(string deviceId, int number, string id, ParamInfo info)
        {
            info.Name = name;
            info.Category = category;
            info.OrderNumber = orderNumber;
            info.Device.Name = deviceName;
            return new Param(deviceId, number, id, info);
        }

        // The fallback runs when the master does not support parameters or AddParam returns null;
        // the parameter then gets a new ParamInfo with the RENNODEX device category and is kept by
        // the device alone.
        return (Communication.Master as IPeripheralMasterParamsSupport)?.AddParam(PluginId, deviceNumber, paramId, Factory)
               ?? Factory(PluginId, deviceNumber, paramId, new ParamInfo(PluginId, paramId, new DeviceInfo(PluginId, DeviceCategory.RENNODEX, null)));
    }

    /// <summary>
    /// Does nothing when the master does not support parameters.
    /// </summary>
    protected void RemoveParam(Param param)
    {
        (Communication.Master as IPeripheralMasterParamsSupport)?.RemoveParam(param);
    }
}
