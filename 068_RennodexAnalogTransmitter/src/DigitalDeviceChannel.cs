/*
 * Represents one discrete channel: an output whose state is derived from a numeric signal and a
 * scale window, and an input whose state is passed to a pluggable processor. SetLastValue turns
 * each incoming value into DigOut. DigOut, NormalState and Refresh reach the module through the
 * Device's E12 connection once DigitalDevice has bound it. The input plugin is chosen by id; its
 * processor is created, initialized and given the current input, and its serialized settings flow
 * both ways between channel and processor. Proxy conversion flattens plugin settings into plain
 * proxy fields and rebuilds them on the way back.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Rennodex.AnalogTransmitter.DigitalInputPlugins;
using Rennodex.AnalogTransmitter.DigitalInputPlugins.Command;
using Rennodex.AnalogTransmitter.DigitalInputPlugins.GlobalError;
using Rennodex.AnalogTransmitter.Logs;
using Rennodex.AnalogTransmitter.NetCore.ProxyModel.Channels;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.AnalogTransmitter;

[Serializable]
public class DigitalDeviceChannel : ChannelBase, IRefreshableChannel
{
    private bool _digInput;
    private DigitalChannelCommandType _commandType;
    private double _signalValue;
    private const string Message = "WM_TRANSMITTER";
    private bool _digOut;
    public const string NormalStatePropertyName = nameof(NormalState);
    private bool _normalState;
    private IE12Device _device;

    /// <summary>
    /// Состояние выхода
    /// </summary>
    [XmlIgnore]
    public bool DigOut
    {
        get => _digOut;
        set
        {
            // A log entry is written only on change, but once a Device is bound the hardware write
            // below runs on every set, so assigning the same value sends it again.
            if (SetProperty(ref _digOut, value))
            {
                DigitalChannelLog.Log(this);
            }

            if (Device is null)
            {
                return;
            }
            Device.E12.SetDigitalChannelState(Number, value);
        }
    }

    public DigitalDeviceChannel()
    {
        // The field already holds this id, so SetProperty reports no change. The setter still goes
        // on because no processor exists yet, and that is how the processor gets created here.
        DigitalInputPluginId = "CommandPlugin";
    }

    /// <inheritdoc />
    public override double ScaleMax
    {
        get => base.ScaleMax;
        set
        {
            // Only a real change re-runs SetLastValue, which recomputes DigOut for the current
            // signal against the new window.
            if (base.ScaleMax.Equals(value)) return;
            base.ScaleMax = value;
            SetLastValue(SignalValue);
        }
    }

    /// <inheritdoc />
    public override double ScaleMin
    {
        get => base.ScaleMin;
        set
        {
            // As with ScaleMax, only a changed bound triggers the DigOut re-evaluation.
            if (base.ScaleMin.Equals(value)) return;
            base.ScaleMin = value;
            SetLastValue(SignalValue);
        }
    }

    public bool NormalState
    {
        get => _normalState;
        set
        {
            // The power-on value is written to the module on every set, changed or not. DigOut is
            // then recomputed because it is defined relative to NormalState.
            if (SetProperty(ref _normalState, value, NormalStatePropertyName))
            {
                DigitalChannelLog.Log(this);
            }

            if (Device is not null)
            {
                Device.E12.SetDigitalChannelPowerOnValue(Number, value);
            }
            
            SetLastValue(SignalValue);
        }
    }

    /// <summary>
    /// Состояние входа
    /// </summary>
    [XmlIgnore]
    public bool DigInput
    {
        get => _digInput;
        set
        {
            // DigitalDevice's 100 ms input poll assigns this repeatedly, so this check makes only
            // real transitions reach the log and the processor.
            if (SetProperty(ref _digInput, value))
            {
                DigitalChannelLog.Log(this);
                DigitalInputProcessor?.SetInputValue(value, this);
            }
        }
    }

    /// <summary>
    /// Модуль, которому принадлежит канал
    /// </summary>
    [XmlIgnore]
    internal IE12Device Device
    {
        get => _device;
        set
        {
            // DigitalDevice assigns this when the channel joins its collection. While it is null,
            // the setters keep state locally and never touch the hardware.
            _device = value;
            if (value is not null)
            {
                DigitalChannelLog.Log(this);
            }
        }
    }

    public DigitalChannelCommandType CommandType
    {
        get => _commandType;
        set
        {
            _commandType = value;
            RaisePropertyChanged(nameof(CommandType));
        }
    }

    /// <summary>
    /// Высталяемое в канал значение
    /// </summary>
    [XmlIgnore]
    public double SignalValue
    {
        get => _signalValue;
        set
        {
            // There is no equality check: every assignment raises and logs, including the repeated
            // ones that come from SetLastValue.
            _signalValue = value;
            RaisePropertyChanged(nameof(SignalValue));
            DigitalChannelLog.Log(this);
        }
    }

    public override void SetLastValue(double value)
    {
        // NaN is stored as 0 before the comparison.
        SignalValue = double.IsNaN(value) ? 0 : value;

        // The window is inclusive. With ScaleMin 0, ScaleMax 10 and NormalState true, a value of
        // 10 gives DigOut true and 12 gives DigOut false.
        if (SignalValue > ScaleMax || SignalValue < ScaleMin)
        {
            DigOut = !NormalState;
            return;
        }

        DigOut = NormalState;
    }

    public override ChannelBase FromProxy(ChannelBaseProxy proxy)
    {
        // The current settings are saved so the end of the method can tell whether the copy
        // changed anything that already recomputed DigOut.
        var currentScaleMin = ScaleMin;
        var currentScaleMax = ScaleMax;
        var currentNormalState = NormalState;
        var currentProviderSettings = DataProviderSettings;
        
        // The predicate picks out the input, normal-state, output and signal properties, which
        // this method handles explicitly below rather than through this copy.
        var channel = proxy.CopyTo(this, (name, _) => name is nameof(DigInput) or NormalStatePropertyName or nameof(DigOut) or nameof(SignalValue));
        ApplyProviderSettings(proxy);

        if (proxy is not DigitalDeviceChannelProxy p)
        {
            return channel;
        }

        // Set only on a difference, since the setter writes the power-on value to the module and
        // recomputes DigOut.
        if (p.NormalState != NormalState)
        {
            NormalState = p.NormalState;
        }

        // Plugin settings are rebuilt only when a processor exists; assigning
        // DigitalInputPluginSettings then pushes them into that processor.
        if (DigitalInputProcessor is not null)
        {
            switch (DigitalInputPluginId)
            {
                case "CommandPlugin":
                    // A command type not defined in the enum falls back to None.
                    var commandType = Enum.IsDefined(typeof(DigitalChannelCommandType), p.CommandType)
                        ? p.CommandType
                        : DigitalChannelCommandType.None;
                    DigitalInputPluginSettings = Serializer.SerializeToStrig(new CommandSettings
                    {
                        CommandType = commandType
                    });
                    break;
                
                case "GlobalErrorPlugin":
                    var bit = p.GlobalErrorBit;
                    // A zero bit from the proxy is replaced by Bits.B00.
                    if (bit == 0)
                    {
                        bit = Bits.B00;
                    }

                    DigitalInputPluginSettings = Serializer.SerializeToStrig(new GlobalErrorSettings
                    {
                        Bit = bit,
                        Channel = p.GlobalErrorChannel
                    });
                    break;
            }
        }

        // The proxy's DigOut acts as a manual override only when scale, normal state and provider
        // settings are all unchanged and it differs from the current output. For example, if
        // ScaleMax moved from 10 to 20, SetLastValue has already decided DigOut and p.DigOut is
        // ignored.
        if (ScaleMin.Equals(currentScaleMin) && ScaleMax.Equals(currentScaleMax) && NormalState == currentNormalState &&
            DataProviderSettings == currentProviderSettings && p.DigOut != DigOut)
        {
            DigOut = p.DigOut;
        }
        return channel;
    }

    public override ChannelBaseProxy ToProxy()
    {
        var proxy = this.CopyTo(new DigitalDeviceChannelProxy());
        proxy = this.FillProviderSettings(proxy);
        // Plugin settings are unpacked into flat proxy fields. Missing or unreadable settings give
        // None for a command plugin, and Bits.B00 with channel 0 for a global-error plugin.
        switch (DigitalInputPluginId)
        {
            case "CommandPlugin":
                var commmandSettings = DeserializeSettings<CommandSettings>(DigitalInputPluginSettings);
                proxy.CommandType = commmandSettings?.CommandType ?? DigitalChannelCommandType.None;
                break;

            case "GlobalErrorPlugin":
                var globalErrorSettings = DeserializeSettings<GlobalErrorSettings>(DigitalInputPluginSettings);
                proxy.GlobalErrorBit = globalErrorSettings?.Bit ?? Bits.B00;
                proxy.GlobalErrorChannel = globalErrorSettings?.Channel ?? 0;
                break;
        }
        return proxy;
    }

    private static T? DeserializeSettings<T>(string settings) where T : class
    {
        // Null or empty settings and any deserialization exception all yield null, which ToProxy
        // maps to defaults.
        if (string.IsNullOrEmpty(settings))
        {
            return null;
        }

        try
        {
            return Serializer.DeserializeFromString<T>(settings);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Called by DigitalDevice's 2 s timer. Values read from the module go straight into the
    /// backing fields and bypass the setters, so nothing is written back to the module and DigOut
    /// is not recomputed.
    /// </summary>
    public void Refresh()
    {
        if (Device is null)
        {
            return;
        }

        if (Device.E12.TryGetDigitalChannelOutState(Number, out var value))
        {
            // DigOut notifies only on change, while NormalState below notifies after every
            // successful read.
            if (value != _digOut)
            {
                _digOut = value;
                DigitalChannelLog.Log(this);
                RaisePropertyChanged(nameof(DigOut));
            }
        }

        if (Device.E12.TryGetDigitalChannelPowerOnValue(Number, out var normalState))
        {
            _normalState = normalState;
            RaisePropertyChanged(NormalStatePropertyName);
        }
    }

    #region Обработка цифрового входа

    public const string DigitalInputPluginIdPropertyName = nameof(DigitalInputPluginId);
    private string _digitalInputPluginId = "CommandPlugin";

    /// <summary>
    /// Идентификатор плагина
    /// </summary>
    [XmlElement(IsNullable = true)]
    public string DigitalInputPluginId
    {
        get => _digitalInputPluginId;
        set
        {
            // The processor is rebuilt when the id changes or when none exists yet; the same id
            // with a live processor returns early.
            if (!SetProperty(ref _digitalInputPluginId, value) && DigitalInputProcessor is not null)
            {
                return;
            }
            var plugin = DigitalInputPluginManager.Instance[value];
            // A null plugin leaves DigitalInputProcessor null, so no input processing happens for
            // this channel.
            DigitalInputProcessor = plugin?.GetProcessor();
        }
    }

    public const string DigitalInputPluginSettingsPropertyName = nameof(DigitalInputPluginSettings);
    private string? _digitalInputPluginSettings;

    /// <summary>
    /// Настройки обработчика 
    /// </summary>
    public string? DigitalInputPluginSettings
    {
        get => _digitalInputPluginSettings;
        set
        {
            // The value is forwarded even when unchanged, so the processor always holds the
            // channel's current string.
            SetProperty(ref _digitalInputPluginSettings, value);
            if (DigitalInputProcessor is not null)
            {
                DigitalInputProcessor.Settings = value;
            }
        }
    }

    public const string DigitalInputProcessorPropertyName = nameof(DigitalInputProcessor);
    private IDigitalInputProcessor? _digitalInputProcessor;

    /// <summary>
    /// Обработчик состояния цифрового входа
    /// </summary>
    [Browsable(false)]
    [XmlIgnore]
    public IDigitalInputProcessor? DigitalInputProcessor
    {
        get => _digitalInputProcessor;
        set
        {
            // The outgoing processor is unsubscribed, and disposed if it is disposable, before it
            // is replaced.
            if (_digitalInputProcessor is not null)
            {
                _digitalInputProcessor.SettingsChanged -= DigitalInputProcessorSettingsChanged;
                if (_digitalInputProcessor is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }

            SetProperty(ref _digitalInputProcessor, value);

            if (_digitalInputProcessor is not null)
            {
                _digitalInputProcessor.SettingsChanged += DigitalInputProcessorSettingsChanged;
                // The new processor is subscribed, initialized with this channel, then given the
                // current DigInput, so it doesn't wait for the next input transition.
                _digitalInputProcessor.Init(this);
                _digitalInputProcessor.SetInputValue(DigInput, this);
            }
        }
    }

    private void DigitalInputProcessorSettingsChanged(IDigitalInputProcessor obj)
    {
        // Settings changed inside the processor are copied back into the channel, which makes them
        // part of its serialized state and its proxy. The current input is then re-applied under
        // the new settings.
        DigitalInputPluginSettings = obj.Settings;
        obj.SetInputValue(DigInput, this);
    }

    #endregion

    #region Мнемосхема
    
    public const string DiCommentPropertyName = nameof(DiComment);
    private string? _diComment;
    
    public string? DiComment
    {
        get => _diComment;
        set => SetProperty(ref _diComment, value);
    }
    
    public const string DoCommentPropertyName = nameof(DoComment);
    private string? _doComment;
    
    public string? DoComment
    {
        get => _doComment;
        set => SetProperty(ref _doComment, value);
    }

    #endregion
}
