/*
 * Mirrors one digital input onto a global-error bit. SetInputValue writes the input state to the
 * bit and bus channel named in GlobalErrorSettings and remembers the last location it raised. That
 * record is guarded by _setSync. It lets the processor release the old location when the settings
 * move and on Dispose, so no stale alarm stays raised. Init must supply the channel before a
 * NeedUpdateValue refresh can re-send the input.
 */
using System.ComponentModel;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.AnalogTransmitter.DigitalInputPlugins.GlobalError;

internal class GlobalErrorProcessor : DataProvider.Helpers.NotifyPropertyChanged, IDigitalInputProcessor, IDisposable
{
    public const string GlobalErrorSettingsPropertyName = "GlobalErrorSettings";

    private readonly object _setSync = new();
    private DigitalDeviceChannel? _channel;
    private GlobalErrorSettings _globalErrorSettings = new();
    private bool _isDisposed;

    private int _setChannel;

    /// <summary>
    /// Together with _setChannel, records the bit this processor last set true. Null means none of
    /// ours is raised.
    /// </summary>
    private Bits? _setBit;
    public event Action<IDigitalInputProcessor>? SettingsChanged;

    public GlobalErrorProcessor()
    {
        // The field's initial settings object never passes through the property setter, so it is
        // hooked here.
        GlobalErrorSettings.PropertyChanged += GlobalErrorSettingsChanged;
        GlobalErrorProcessorManager.NeedUpdateValue += NeedUpdateValue;
    }
    private void NeedUpdateValue()
    {
        PanelThreadHelper.QueueUserWorkItem(() =>
        {
            // The disposed and null-channel checks come after the three-second wait because either
            // can change during it.
            Thread.Sleep(3000);

            if (_isDisposed || _channel == null)
            {
                return;
            }
            // Повторно вызываем для "оживления" всех тригеров.
            GlobalErrorProcessorManager.SetBit(GlobalErrorSettings.Bit, _channel.DigInput, GlobalErrorSettings.Channel);
        });
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }
        _isDisposed = true;

        if (GlobalErrorSettings != null)
        {
            GlobalErrorSettings.PropertyChanged -= GlobalErrorSettingsChanged;
        }
        GlobalErrorProcessorManager.NeedUpdateValue -= NeedUpdateValue;
        
        // Copying and nulling the record under the lock lets only one of Dispose and the settings
        // handler release it. The bus write itself runs outside the lock.
        Bits? bit;
        int channel;
        lock (_setSync)
        {
            bit = _setBit;
            channel = _setChannel;
            _setBit = null;
        }
        if (bit.HasValue)
        {
            GlobalErrorProcessorManager.SetBit(bit.Value, false, channel);
        }
    }

    #region IDigitalInputProcessor members

    public void Init(DigitalDeviceChannel channel)
    {
        _channel = channel;
    }
    public void SetInputValue(bool value, DigitalDeviceChannel channel)
    {
        var bit = GlobalErrorSettings.Bit;
        var ch = GlobalErrorSettings.Channel;
        GlobalErrorProcessorManager.SetBit(bit, value, ch);
        
        lock (_setSync)
        {
            // Example: true with bit A on channel 2 records A/2. A later false for A/2 forgets it,
            // but a false for another location keeps A/2 recorded for release.
            if (value)
            {
                _setBit = bit;
                _setChannel = ch;
            }
            else if (_setBit == bit && _setChannel == ch)
            {
                _setBit = null;
            }
        }
    }
    public string Settings
    {
        get => Serializer.SerializeToStrig(GlobalErrorSettings);
        set
        {
            try
            {
                var settings = Serializer.DeserializeFromString<GlobalErrorSettings>(value);
                // A null result keeps the current settings. Values are copied into the existing
                // object so that its change subscription stays in place.
                if (settings == null)
                {
                    return;
                }
                GlobalErrorSettings.Bit = settings.Bit;
                GlobalErrorSettings.Channel = settings.Channel;
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }

    #endregion

    #region Private Functions

    #region build settings update

    private void GlobalErrorSettingsChanged(object? sender, PropertyChangedEventArgs e)
    {
        Bits? oldValue = null;
        var oldChannel = 0;

        lock (_setSync)
        {
            // Example: A/1 is recorded and the settings channel changes to 2, so A/1 is written
            // false.
            if (_setBit.HasValue && (_setBit.Value != GlobalErrorSettings.Bit || _setChannel != GlobalErrorSettings.Channel))
            {
                // Здесь мы проверяем (по условию выше), что нужно отменить значение.
                oldValue = _setBit;
                oldChannel = _setChannel;

                _setBit = null;
            }
        }
        if (oldValue.HasValue)
        {
            GlobalErrorProcessorManager.SetBit(oldValue.Value, false, oldChannel);
        }
        SettingsChanged?.Invoke(this);
    }

    #endregion



    #endregion

    #region Properties

    public GlobalErrorSettings GlobalErrorSettings
    {
        get => _globalErrorSettings;
        set
        {
            if (_globalErrorSettings != null)
            {
                _globalErrorSettings.PropertyChanged -= GlobalErrorSettingsChanged;
            }
            _globalErrorSettings = value;
            RaisePropertyChanged(GlobalErrorSettingsPropertyName);
            if (_globalErrorSettings != null)
            {
                _globalErrorSettings.PropertyChanged += GlobalErrorSettingsChanged;
            }
        }
    }

    #endregion
}
