/*
 * Models a digital I/O module whose channels mirror the module's discrete lines through one E12
 * connection. Create builds the numbered channels, and the collection-changed handler binds each
 * added channel to this device. When the connection comes up, every channel is given its data
 * provider's current value. Two timers start polling 5 s after construction: every 100 ms the
 * input bit mask is copied into each channel's DigInput, and every 2 s each channel reads back its
 * output and power-on state. Proxy conversion copies device and channel state for transfer between
 * processes.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Rennodex.AnalogTransmitter.DataProvider;
using Rennodex.AnalogTransmitter.Helpers;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.AnalogTransmitter.Connection;
using Rennodex.AnalogTransmitter.NetCore.ProxyModel.Channels;
using Rennodex.AnalogTransmitter.NetCore.ProxyModel.Devices;
using Timer = System.Threading.Timer;

namespace Rennodex.AnalogTransmitter;

public class DigitalDevice : DeviceBase, IE12Device
{
    private readonly E12 _e12;
    private readonly ObservableCollection<DigitalDeviceChannel> _channels = [];
    private readonly Timer _inputTimer;
    private readonly Timer _statusTimer;

    private DigitalDevice()
    {
        // Both the input and output counts are read live from the channel collection, cast to
        // byte, so they track channels added later. The analog getters are null, so E12 keeps its
        // defaults, which report 0.
        _e12 = new E12(() => (byte)_channels.Count, () => (byte)_channels.Count, null, null);
        _e12.Connected += Connected;
        _channels.CollectionChanged += ChannelsCollectionChanged;

        _inputTimer = PanelThreadHelper.CreateTimer(UpdateInputStatus);
        // Change takes the due time and then the period, in milliseconds: first input poll after
        // 5000 ms, then one every 100 ms.
        _inputTimer.Change(5000, 100);

        _statusTimer = PanelThreadHelper.CreateTimer(UpdateStatus);
        // Output and power-on read-back runs less often: every 2000 ms after the same 5000 ms
        // delay.
        _statusTimer.Change(5000, 2000);
    }

    private void Connected(object sender, EventArgs e)
    {
        // Iterates a snapshot, so channels added while the handler runs don't break the
        // enumeration.
        foreach (var channel in _channels.ToArray())
        {
            ApplyProviderValue(channel);
        }
    }

    /// <summary>
    /// Pushes the provider's current item through SetLastValue, which recomputes DigOut for a
    /// digital channel. A channel without a provider is left as it is, and any exception is logged
    /// instead of escaping to the event caller.
    /// </summary>
    private void ApplyProviderValue(ChannelBase channel)
    {
        try
        {
            var provider = channel.Provider;
            if (provider is not null)
            {
                channel.SetLastValue(provider.GetDataItem());
            }
        }
        catch (Exception ex)
        {
            EventsLogger.Error(this, ex);
        }
    }

    private void UpdateStatus()
    {
        foreach (var channel in Channels)
        {
            // Refresh reads back state from the module and returns at once for a channel with no
            // Device.
            channel.Refresh();
        }
    }

    private void ChannelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        try
        {
            // Only additions are processed; removals, resets and moves bring no new items and
            // return here.
            if (e.NewItems is null || e.NewItems.Count <= 0)
            {
                return;
            }

            foreach (var channel in e.NewItems.OfType<DigitalDeviceChannel>())
            {
                // Binding Device is what lets the channel's setters write to the hardware; until
                // then they only change local state.
                channel.Device = this;
                channel.DeviceId = Id;
                // A channel added after the connection is up gets its value now, because the
                // Connected handler has already run.
                if (_e12.IsConnected)
                {
                    ApplyProviderValue(channel);
                }
            }
        }
        catch (Exception ex)
        {
            EventsLogger.Error(this, ex);
        }
    }

    public static DigitalDevice Create(MoxaType type, byte channelsCount)
    {
        // The object initializer runs after the private constructor, so the collection handler is
        // already subscribed and binds each channel added below.
        var device = new DigitalDevice { Type = type };
        for (var i = 0; i < channelsCount; i++)
        {
            // Numbers run from 0 to channelsCount - 1 and serve as the hardware channel index.
            device._channels.Add(new DigitalDeviceChannel { Number = i });
        }
        return device;
    }

    private void UpdateInputStatus()
    {
        try
        {
            if (!_e12.IsConnected)
            {
                return;
            }
            var statuses = _e12.GetDigitalInputSatus();
            if (statuses is null)
            {
                return;
            }

            // statuses has one entry per channel, because E12's input-count getter returns this
            // same collection count.
            for (var i = 0; i < Channels.Count; i++)
            {
                Channels[i].DigInput = statuses[i];
            }
        }
        catch (Exception ex)
        {
            EventsLogger.Error(this, ex);
        }
    }

    E12 IE12Device.E12 => _e12;

    /// <summary>
    /// Каналы модуля
    /// </summary>
    public ObservableCollection<DigitalDeviceChannel> Channels => _channels;

    /// <summary>
    /// Освобождение ресурсов
    /// </summary>
    public override void Dispose()
    {
        try
        {
            // Timers are disposed before the connection is closed. ReleaseProviders sits outside
            // the try, so it still runs when closing throws.
            _inputTimer?.Dispose();
            _statusTimer?.Dispose();
            _e12.Close();
        }
        catch (Exception ex)
        {
            EventsLogger.Error(this, ex);
        }
        ReleaseProviders();
    }

    /// <summary>
    /// IP адрес модуля
    /// </summary>
    public override string Ip
    {
        // There is no backing field: the IP address and the password are stored on the connection
        // object.
        get => _e12.IpAddressAsString;
        set
        {
            _e12.IpAddressAsString = value;
            RaisePropertyChanged(nameof(Ip));
        }
    }

    /// <summary>
    /// Пароль доступа к модулю
    /// </summary>
    public override string Password
    {
        get => _e12.Password;
        set
        {
            _e12.Password = value;
            RaisePropertyChanged(nameof(Password));
        }
    }

    /// <summary>
    /// Подключение
    /// </summary>
    public override IConnection Connection => _e12;

    /// <summary>
    /// Каналы модуля
    /// </summary>
    public override ChannelBase[] ChannelsBase => Channels.OfType<ChannelBase>().ToArray();

    /// <summary>
    /// Получить прокси для передачи модуля между процессами
    /// </summary>
    public override DeviceBaseProxy ToProxy()
    {
        // IsConnected is sampled at call time, so the proxy is a snapshot.
        var proxy = this.CopyTo(new DigitalDeviceProxy
        {
            DeviceType = nameof(DigitalDeviceProxy),
            IsConnected = Connection.IsConnected
        });
        // Each channel builds its own proxy; OfType keeps only results of type
        // DigitalDeviceChannelProxy.
        proxy.Channels = Channels.OfType<DigitalDeviceChannel>().Select(ch => ch.ToProxy()).OfType<DigitalDeviceChannelProxy>().ToArray();
        return proxy;
    }

    /// <summary>
    /// Принять данные из прокси
    /// </summary>
    /// <param name="proxy"></param>
    public override DeviceBase FromProxy(DeviceBaseProxy proxy)
    {
        return proxy.CopyTo(this, null);
    }
}
