/*
 * Exposes one data parameter of an instrument as a peripheral channel. Initialize binds the
 * instrument and the parameter. Bytes the instrument reports for that parameter are raised as
 * DataReceived, and SendData passes bytes back through the instrument. Version mirrors a Version
 * parameter of the same device, and the start channel is read and written through that device's
 * Channel parameter. Before Initialize and after DeInitialize, the channel reports itself
 * disconnected, drops sent data and returns -1 or false from its queries.
 */
using System.ComponentModel;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Panel.Aggregator.Scheduler.Communication;

public class InstrumentPeripheralChannel : NotifyPropertyChanged, IPeripheralChannelFirmwareVersionSupport
{
    private Param? _dataParam;
    private Param? _versionParam;
    private IPeripheralSupport? _peripheralSupport;
    private string? _version;
    /// <summary>
    /// Kept after DeInitialize, unlike the support reference, so Instrument still names the last
    /// bound instrument.
    /// </summary>
    private IPeripheralSupport? _instrument;

    public IPeripheralPlugin Plugin { get; }

    public void Initialize(IPeripheralSupport instrument, Param dataParam)
    {
        _instrument = instrument;
        // The earlier instrument's handler is removed first, so re-initializing does not deliver
        // data twice.
        if (_peripheralSupport is not null)
        {
            _peripheralSupport.PeripheralDataReceived -= PeripheralDataReceived;
        }

        _dataParam = dataParam;
        // The version is looked up by the data parameter's device id and number; when it is
        // absent, Version becomes None.
        _versionParam = instrument.Params[dataParam.Id.DeviceId, dataParam.Id.DeviceNumber, "Version"];
        if (_versionParam is not null)
        {
            _versionParam.PropertyChanged += VersionChanged;
        }
        _peripheralSupport = instrument;

        if (_peripheralSupport is not null)
        {
            _peripheralSupport.PeripheralDataReceived += PeripheralDataReceived;
        }

        RaiseConnectedStateChanged();
        RaisePropertyChanged(nameof(IsConnected));

        // Sets Version from the current value without waiting for a change.
        VersionChanged(null, null);
    }

    private void VersionChanged(object? sender, PropertyChangedEventArgs? e)
    {
        // A present parameter with no measured value gives an empty string.
        Version = _versionParam is null ? "None" : _versionParam.Measured?.ToString() ?? "";
    }

    public void DeInitialize()
    {
        if (_peripheralSupport is not null)
        {
            _peripheralSupport.PeripheralDataReceived -= PeripheralDataReceived;
        }
        
        if (_versionParam is not null)
        {
            _versionParam.PropertyChanged -= VersionChanged;
        }

        _dataParam = null;
        _peripheralSupport = null;
            
        RaiseConnectedStateChanged();
        RaisePropertyChanged(nameof(IsConnected));
    }

    private void PeripheralDataReceived(IPeripheralSupport instrument, Param param, byte[] data)
    {
        // Only data for the parameter bound in Initialize is passed on, matched by id.
        if (param.Id != _dataParam!.Id)
        {
            return;
        }

        RaiseDataReceived(data);
    }

    public event Action<byte[]>? DataReceived;

    public void SendData(byte[] data)
    {
        // Data sent while unbound is dropped silently.
        if (_peripheralSupport is null)
        {
            return;
        }

        _peripheralSupport.SendDataToPeripheral(_dataParam!, data);
    }

    public int GetInletsCount()
    {
        return _peripheralSupport?.InletsCount ?? -1;
    }

    public int GetStartChannelsCount()
    {
        return _peripheralSupport?.StartChannelsCount ?? -1;
    }

    public bool SetStartChannel(int startChannel)
    {
        // Returns false when unbound or when the device has no Channel parameter.
        if (_dataParam is null || _peripheralSupport is null)
        {
            return false;
        }

        var param = _peripheralSupport.Params[_dataParam.Id.DeviceId, _dataParam.Id.DeviceNumber, "Channel"];
        if (param is null)
        {
            return false;
        }

        var startChannelInfo = param.Info as EnumInfo;

        // With no enum description, or an enum of at least three names, the value is stored
        // unchanged. A smaller enum caps it at 1, so 5 becomes 1 while 0 stays 0.
        param.Assigned = startChannelInfo is null || startChannelInfo.Names.Count >= 3 ? startChannel : param.Assigned = Math.Min(1, startChannel);

        return true;
    }

    public int GetStartChannel()
    {
        if (_dataParam is null || _peripheralSupport is null)
        {
            return -1;
        }

        var param = _peripheralSupport.Params[_dataParam.Id.DeviceId, _dataParam.Id.DeviceNumber, "Channel"];
        if (param is null)
        {
            return -1;
        }

        var result = param.GetValue<int>(param => param.Assigned);

        var startChannelInfo = param.Info as EnumInfo;

        // The reverse mapping: for an enum with fewer than three names, any nonzero assigned value
        // reads back as int.MaxValue, while 0 reads back as 0.
        return startChannelInfo is null || startChannelInfo.Names.Count >= 3 || result == 0 ? result : int.MaxValue;
    }

    /// <summary>
    /// Connected only while both the instrument and the data parameter are bound.
    /// </summary>
    public bool IsConnected => _peripheralSupport is not null && _dataParam is not null;

    public string? Name => null;
        
    public event Action<IPeripheralChannel, bool>? ConnectedStateChanged;

    public IPeripheralPlugin Owner => Plugin;

    public void Reset()
    {
            
    }

    protected virtual void RaiseDataReceived(byte[] data)
    {
        DataReceived?.Invoke(data);
    }

    protected virtual void RaiseConnectedStateChanged()
    {
        ConnectedStateChanged?.Invoke(this, IsConnected);
    }

    public Param? DataParam => _dataParam;

    public string? Version
    {
        get => _version;
        set => SetProperty(ref _version, value);
    }

    public IPeripheralSupport? Instrument => _instrument;

    public InstrumentPeripheralChannel(IPeripheralPlugin plugin)
    {
        this.Plugin = plugin;
    }
}
