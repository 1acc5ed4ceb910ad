/*
 * Collects firmware and identity strings for the instrument from two packets. Each VersionsPacket1
 * update carries one Index and one text. PacketUpdated uses the Index to choose which property
 * receives the text, keeps unrecognised indices in a side table, and passes the serial and centre
 * version on through the constructor's setter callbacks. An IdentifyPacket update sets DeviceType
 * and hands its converter text to the model setter. Every string property goes through
 * SerialCorrector.CorrectSerial before it is stored.
 */
using System.Collections;
using System.ComponentModel;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.PM2.Helpers;

namespace Rennodex.Panel.PM2.Model;

[DeviceAlias(Alias = "Versions")]
internal class Versions : NotifyPropertyChanged, IDevice<byte>, IDisposable
{
    private readonly Action<string> _serialSetter;
    private readonly Action<string> _modelSetter;
    private readonly Action<string> _centrSetter;
    private readonly VersionsPacket1 _versionsPacket;
    private readonly IdentifyPacket _identifyPacket;
    private readonly Dictionary<string, string> _unknownDevices = new Dictionary<string, string>();
    private string _center;
    private string _centrCompilationDate;
    private string _loaderVersion;
    private string _serial;
    private string _ampAddress;
    private string _gasModule;
    private string _temperatureModule;
    private string _keyboard;
    private Pm2DeviceType _deviceType;

    public Versions(IInstrument instrument, VersionsPacket1 versionsPacket, Action<string> serialSetter, Action<string> modelSetter, Action<string> centrSetter, IdentifyPacket identifyPacket)
    {
        _serialSetter = serialSetter;
        _modelSetter = modelSetter;
        _centrSetter = centrSetter;
        _versionsPacket = versionsPacket;
        _versionsPacket.Updated += PacketUpdated;
        _identifyPacket = identifyPacket;
        _identifyPacket.Updated += PacketUpdated;


        // The filter passed to FlatParams returns true for every info.
        FlatParams = new FlatParams<byte>(this, instrument, info => true);
    }

    private void PacketUpdated(object sender, EventArgs e)
    {
        // Any sender other than the versions packet is treated as the identify packet.
        if (sender == _versionsPacket)
        {
            switch (_versionsPacket.Index)
            {
                case 0x40:
                    {
                        // Version-style indices keep only the text from the first 'v' onward; a
                        // text with no 'v' passes an empty string to the property.
                        var version = GetVersion(_versionsPacket.Version);
                        Center = version.Value;
                    }
                    break;
                case 0x41:
                    // The compilation date and the address index keep the raw text, not split by
                    // GetVersion.
                    CentrCompilationDate = _versionsPacket.Version;
                    break;
                case 0x42:
                    {
                        var version = GetVersion(_versionsPacket.Version);
                        LoaderVersion = version.Value;
                    }
                    break;
                case 0x43:
                    // '#' and spaces are stripped first, so "#12 34" becomes "1234". The setter
                    // then receives Serial as read back after correction.
                    Serial = _versionsPacket.Version.Replace("#", "").Replace(" ", "");
                    _serialSetter(Serial);
                    break;
                case 0x44:
                    AmpAddress = _versionsPacket.Version;
                    break;
                case 0x20:
                    {
                        var version = GetVersion(_versionsPacket.Version);
                        TemperatureModule = version.Value;
                    }
                    break;
                case 0x10:
                    {
                        var version = GetVersion(_versionsPacket.Version);
                        GasModule = version.Value;
                    }
                    break;
                case 0x30:
                    {
                        var version = GetVersion(_versionsPacket.Version);
                        Keyboard = version.Value;
                    }
                    break;
                default:
                    {
                        var version = GetVersion(_versionsPacket.Version);
                        // Unknown indices are recorded only when a 'v' part exists, keyed by hex
                        // index plus prefix: Index 0x15 with "Mod v1.2" gives key "0X15 Mod " and
                        // value "v1.2". A repeat overwrites the entry.
                        if (!string.IsNullOrEmpty(version.Value))
                        {
                            _unknownDevices[$"0X{_versionsPacket.Index.ToString("X2")} {version.Key}"] = version.Value;
                        }
                    }
                    break;
            }
        }
        else
        {
            // The first code is cast straight to Pm2DeviceType, and the model setter gets the
            // string from the enum's TypeDescriptor converter.
            DeviceType = (Pm2DeviceType)_identifyPacket.Codes[0];
            _modelSetter(TypeDescriptor.GetConverter(typeof(Pm2DeviceType)).ConvertToString(DeviceType));
        }
    }

    /// <summary>
    /// Splits at the first lowercase 'v': the tail becomes Value and the text before it becomes
    /// Key, with NUL characters removed from both. "Gas\0 v2.1\0" gives Key "Gas " and Value
    /// "v2.1"; a text without 'v' gives two empty strings.
    /// </summary>
    private KeyValuePair<string, string> GetVersion(string source)
    {
        var sign = new string(source.SkipWhile(c => c != 'v').ToArray());
        if (string.IsNullOrEmpty(sign))
        {
            return new KeyValuePair<string, string>(string.Empty, string.Empty);
        }
        return new KeyValuePair<string, string>(source.Replace(sign, "").Replace("\0", ""), sign.Replace("\0", ""));
    }

    [MeasuredParameter]
    public string Center
    {
        get => _center;
        set
        {
            // The centre setter is called only when SetProperty reports a change, and it receives
            // the corrected value.
            if (SetProperty(ref _center, SerialCorrector.CorrectSerial(value)))
            {
                _centrSetter(SerialCorrector.CorrectSerial(value));
            }
        }
    }

    [MeasuredParameter]
    public string CentrCompilationDate
    {
        get => _centrCompilationDate;
        set => SetProperty(ref _centrCompilationDate, SerialCorrector.CorrectSerial(value));
    }

    [MeasuredParameter]
    public string LoaderVersion
    {
        get => _loaderVersion;
        set => SetProperty(ref _loaderVersion, SerialCorrector.CorrectSerial(value));
    }

    [MeasuredParameter]
    public string Serial
    {
        get => _serial;
        set => SetProperty(ref _serial, SerialCorrector.CorrectSerial(value));
    }

    [MeasuredParameter]
    public string AmpAddress
    {
        get => _ampAddress;
        set => SetProperty(ref _ampAddress, SerialCorrector.CorrectSerial(value));
    }

    [MeasuredParameter]
    public string GasModule
    {
        get => _gasModule;
        set => SetProperty(ref _gasModule, SerialCorrector.CorrectSerial(value));
    }

    [MeasuredParameter]
    public string TemperatureModule
    {
        get => _temperatureModule;
        set => SetProperty(ref _temperatureModule, SerialCorrector.CorrectSerial(value));
    }

    [MeasuredParameter]
    public string Keyboard
    {
        get => _keyboard;
        set => SetProperty(ref _keyboard, SerialCorrector.CorrectSerial(value));
    }

    [MeasuredParameter]
    public Pm2DeviceType DeviceType
    {
        get => _deviceType;
        set => SetProperty(ref _deviceType, value);
    }

    /// <summary>
    /// Returns the live dictionary, so later unknown entries appear in it without a new call.
    /// </summary>
    public IEnumerable<KeyValuePair<string, string>> Unknowns => _unknownDevices;

    /// <summary>
    /// Only the identify packet is listed here, though the versions packet is still listened to.
    /// </summary>
    public IEnumerable<IPacket<byte>> Packets => new IPacket<byte>[] { _identifyPacket };

    public FlatParams<byte> FlatParams { get; private set; }

    /// <summary>
    /// Unsubscribes both handlers added in the constructor.
    /// </summary>
    void IDisposable.Dispose()
    {
        _versionsPacket.Updated -= PacketUpdated;
        _identifyPacket.Updated -= PacketUpdated;
    }
}
