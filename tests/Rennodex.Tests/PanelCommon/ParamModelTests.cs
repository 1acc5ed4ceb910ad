/*
 * Exercises the shared panel model. FlatParams reads the parameter attributes on a
 * NotifyPropertyChanged model, adds one param per alias to a TestInstrument through AddParam, and
 * keeps values in step both ways. Other tests cover Params lookup, the profile text round trips,
 * StoreManager's event order, ChangeTracker bursts and ProcessAll failures.
 */
using System.ComponentModel;
using System.Reflection;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Xunit;

namespace Rennodex.Tests.PanelCommon
{
    /// <summary>
    /// An instrument model as plugins write them: attributed properties on a NotifyPropertyChanged.
    /// </summary>
    [DeviceAlias(Alias = "Oven")]
    public class OvenModel : NotifyPropertyChanged
    {
        private double _temperature;
        private int _setpoint;
        private bool _overheat;
        private List<float> _program = new List<float>();

        /// <summary>
        /// With the class alias Oven and no named device, this becomes the param Oven1.Temperature,
        /// and its value is read as Measured.
        /// </summary>
        [MeasuredParameter]
        public double Temperature
        {
            get => _temperature;
            set => SetProperty(ref _temperature, value);
        }

        /// <summary>
        /// Setpoint and Overheat share the alias Target, so together they make one param,
        /// Oven1.Target: the tests show Setpoint drives its Assigned value and Overheat its Wrong
        /// flag.
        /// </summary>
        [AssignedParameter(Alias = "Target")]
        public int Setpoint
        {
            get => _setpoint;
            set => SetProperty(ref _setpoint, value);
        }

        [WarningParameter(Alias = "Target")]
        public bool Overheat
        {
            get => _overheat;
            set => SetProperty(ref _overheat, value);
        }

        /// <summary>
        /// The mode attribute gives the param the Mode category, and an object array assigned to
        /// it, such as { 1.5, 2 }, is converted element by element into this List&lt;float&gt;.
        /// </summary>
        [ModeParameter]
        public List<float> Program
        {
            get => _program;
            set => SetProperty(ref _program, value);
        }

        /// <summary>
        /// Neither this ignored property nor the unattributed NotAParameter below appears among the
        /// params the tests list.
        /// </summary>
        [IgnoreParameter]
        public int Hidden { get; set; }

        public int NotAParameter { get; set; }
    }

    /// <summary>
    /// Host side of an instrument plugin: keeps Params and adds params the way the plugins'
    /// instruments do (existing one returned, else made by the factory and described).
    /// </summary>
    public class TestInstrument : IInstrument
    {
        private readonly ParamInfoEngine _engine;
        private readonly RefParamInfos _refInfos;

        public TestInstrument()
        {
            _engine = new ParamInfoEngine(this);
            _refInfos = new RefParamInfos(ParamInfos);
        }

        public Params Params { get; } = new Params();
        public ParamInfos ParamInfos { get; } = new ParamInfos();

        /// <summary>
        /// Looks the key up first and builds the param only on a miss, so repeated calls for one
        /// device id, number and param id return the same object and never add a second entry.
        /// </summary>
        public T AddParam<T>(string deviceId, int number, string paramId, Func<string, int, string, ParamInfo, T> factory) where T : Param
        {
            var param = Params[deviceId, number, paramId];
            if (param == null)
            {
                // The factory gets a placeholder info for an Undefined device with an empty name,
                // and the engine's info replaces it on the next line before the param is stored.
                param = factory(deviceId, number, paramId, new ParamInfo(deviceId, paramId, new DeviceInfo(deviceId, DeviceCategory.Undefined, string.Empty)));
                param.Info = _engine.GetInfo(param, Params, ParamInfos, _refInfos, factory);
                Params[deviceId, number, paramId] = param;
            }
            return (T)param;
        }

        public void RemoveParam(Param param) => Params.Remove(param);

        /// <summary>
        /// Initialize only keeps the settings; the members below do nothing, return empty values or
        /// null, or throw on Connect.
        /// </summary>
        public void Initialize(InstrumentSettings settings) => Settings = settings;
        public InstrumentSettings Settings { get; private set; }
        public string PluginId => "Test";
        public InstrumentNamespace NameSpace { get; }
        public void RefreshParamInfos() { }
        public void RunConfig() { }
        public void Connect(string connection) => throw new NotSupportedException();
        public void Connect(Client connection) => throw new NotSupportedException();
        public void Disconnect() { }
        public bool IsConnected => false;
        public bool IsAllParamsLoaded => true;
        public string GetModeText => "";
        public event EventHandler ConnectedStateChanged;
        public event Action<IInstrument> AllParametersLoaded;
        public string GetModeXml(ModeType modeType) => "";
        public void SetModeXml(ModeType modeType, string xml) { }
        public IInstrumentUnits Units => null;
        public Params LoadModeParams(string xml) => null;
        public object Tag { get; set; }
        public string Version => "";
        public void ResendData() { }
        public bool IsOnAnalysis(int channel) => false;
        public string Model => "";
        public string SerialNumber => "";
        public IEnumerable<UnitVersion> GetVersions() => Array.Empty<UnitVersion>();
        public event Action<IInstrument> OnShutDown;
        public event Action<IInstrument> OnConnectionFailed;
        public event Action<IInstrument> OnDataCorrupted;
        public string CheckMode(ModeType modeType, string xml, int startChannel) => null;
        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataRx;
        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataTx;
        public event Action<IDiagnosticLogSupport, string> DiagDataTextRx;
        public event Action<IDiagnosticLogSupport, string> DiagDataTextTx;
        public void Dispose() { }
    }

    public class ParamModelTests
    {
        [Fact]
        public void FlatParams_ListsAttributedPropertiesAsInstrumentParams()
        {
            // Temperature is set before FlatParams exists, and the param later reads 181.5, so the
            // property's current value is taken when the param is created.
            var model = new OvenModel { Temperature = 181.5 };
            var instrument = new TestInstrument();

            var flat = new FlatParams<byte>(model, instrument);

            var ids = instrument.Params.Select(p => p.Id.ToString()).OrderBy(s => s).ToArray();
            // The ids are sorted for the comparison. Target appears once despite its two
            // properties, and neither Hidden nor NotAParameter is listed.
            Assert.Equal(new[] { "Oven1.Program", "Oven1.Target", "Oven1.Temperature" }, ids);
            Assert.Equal(instrument.Params.ToArray(), flat.ToArray());
            Assert.Equal(181.5, instrument.Params["Oven", 1, "Temperature"].Measured);
            Assert.True(instrument.Params["Oven", 1, "Program"].Info.Category.HasFlag(ParamCategory.Mode));
        }

        [Fact]
        public void FlatParams_PropertyFilterAndNamedDevice()
        {
            var model = new NamedOven();
            var instrument = new TestInstrument();

            // The filter receives each property and here drops Program, while NamedOven's Id T and
            // Number 2 replace the alias Oven and the number 1 in the keys.
            new FlatParams<byte>(model, instrument, p => p.Name != nameof(OvenModel.Program));

            Assert.NotNull(instrument.Params["T", 2, "Temperature"]);
            Assert.Null(instrument.Params["T", 2, "Program"]);
        }

        private class NamedOven : OvenModel, INamedDevice<byte>
        {
            public string Id => "T";
            public int Number => 2;
            public IEnumerable<IPacket<byte>> Packets => null;
            public FlatParams<byte> FlatParams => null;
        }

        [Fact]
        public void ParamValue_ReachesPropertyAndRaisesChange()
        {
            var model = new OvenModel();
            var instrument = new TestInstrument();
            new FlatParams<byte>(model, instrument);
            var target = instrument.Params["Oven", 1, "Target"];
            var program = instrument.Params["Oven", 1, "Program"];
            var changed = new List<string>();
            target.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            var modelChanged = new List<string>();
            model.PropertyChanged += (s, e) => modelChanged.Add(e.PropertyName);

            // A double 42.0 lands in the int Setpoint as 42, and the mixed double and int array
            // becomes the floats 1.5f and 2f.
            target.Assigned = 42.0;
            program.Assigned = new object[] { 1.5, 2 };

            Assert.Equal(42, model.Setpoint);
            Assert.Equal(new List<float> { 1.5f, 2f }, model.Program);
            Assert.Contains(nameof(OvenModel.Setpoint), modelChanged);
            Assert.Contains(nameof(Param.Assigned), changed);
        }

        [Fact]
        public void ModelChange_IsRaisedAsParamValueChange()
        {
            var model = new OvenModel();
            var instrument = new TestInstrument();
            new FlatParams<byte>(model, instrument);
            var target = instrument.Params["Oven", 1, "Target"];
            var changed = new List<string>();
            target.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Overheat is set first so the order of the recorded names can be checked: Wrong, then
            // Assigned, both on the one Target param.
            model.Overheat = true;
            model.Setpoint = 7;

            Assert.Equal(new[] { nameof(Param.Wrong), nameof(Param.Assigned) }, changed);
            Assert.True(target.Wrong);
            Assert.Equal(7, target.Assigned);
        }

        [Fact]
        public void SetProperty_RaisesOldAndNewOnlyOnChange()
        {
            var model = new OvenModel();
            var args = new List<PropertyChangedEventArgs>();
            model.PropertyChanged += (s, e) => args.Add(e);

            model.Setpoint = 5;
            // The repeated value 5 raises nothing, so exactly one event is recorded; it is the
            // extended args type carrying old value 0 and new value 5.
            model.Setpoint = 5;

            var ex = Assert.IsType<PropertyChangedEventArgsEx>(Assert.Single(args));
            Assert.Equal((nameof(OvenModel.Setpoint), 0, 5), (ex.PropertyName, ex.OldValue, ex.NewValue));
        }

        [Fact]
        public void Params_AddressedByKeyOfAnotherInstance()
        {
            var @params = new Params();
            // The cast to ParamInfo selects the constructor overload that takes a ParamInfo for
            // the null argument.
            var param = new Param("D", 1, "P", (ParamInfo)null);
            @params[new Id("D", 1, "P")] = param;

            // The key is a new Id built from a ParamId, not the instance used to store the param,
            // so lookup goes by the key's value; another device number finds nothing, and
            // assigning null removes the entry.
            Assert.Same(param, @params[new ParamId { DeviceId = "D", DeviceNumber = 1, ParameterId = "P" }.ToId()]);
            Assert.Null(@params["D", 2, "P"]);
            @params["D", 1, "P"] = null;
            Assert.Empty(@params);
        }

        [Fact]
        public void ConnectionParameters_SurviveProfileText()
        {
            // Ethernet is written and Tcp comes back, as the assertion below expects; address,
            // port and serial keep their values, and empty text deserializes with Port 0.
            var text = new ConnectionParameters { ConnectionType = ConnectionType.Ethernet, Address = 0x0100007F, Port = 2010, Serial = "42" }.Serialize();

            var back = ConnectionParameters.Deserialize(text);

            Assert.Equal((ConnectionType.Tcp, 0x0100007Fu, 2010, "42"), (back.ConnectionType, back.Address, back.Port, back.Serial));
            Assert.Equal(0, ConnectionParameters.Deserialize("").Port);
        }

        [Fact]
        public void InstrumentSettings_KeepTypedValuesThroughProfileText()
        {
            var settings = new InstrumentSettings();
            // Values go in typed through SetValue and raw through the indexer, and after the text
            // round trip GetValue returns them with their types; a missing key yields the default
            // passed in, here 3.0.
            settings.SetValue("Scale", 1000.5);
            settings.SetValue("Kind", ModeType.Config);
            settings["Raw"] = "x";

            var back = Rennodex.Panel.Common.Primitives.Helpers.Serializer.DeserializeFromString<InstrumentSettings>(
                Rennodex.Panel.Common.Primitives.Helpers.Serializer.SerializeToStrig(settings));

            Assert.Equal(1000.5, back.GetValue("Scale", 0.0));
            Assert.Equal(ModeType.Config, back.GetValue("Kind", ModeType.Mode));
            Assert.Equal("x", back["Raw"]);
            Assert.Equal(3.0, back.GetValue("Missing", 3.0));
        }

        [Fact]
        public void StoreManager_AsksHoldersBeforeWriting()
        {
            var order = new List<string>();
            Action<object> need = o => order.Add("need " + o);
            Action<object> stored = o => order.Add("stored " + o);
            // The events are static, so the handlers are removed in finally, even if StoreSettings
            // throws, to leave no subscribers behind for other tests.
            StoreManager.NeedStoreSettings += need;
            StoreManager.SettingsStored += stored;
            try
            {
                StoreManager.StoreSettings(this, true);
            }
            finally
            {
                StoreManager.NeedStoreSettings -= need;
                StoreManager.SettingsStored -= stored;
            }

            // NeedStoreSettings fires before SettingsStored, and each receives the flag true
            // passed to StoreSettings.
            Assert.Equal(new[] { "need True", "stored True" }, order);
        }

        [Fact]
        public void ChangeTracker_FollowsNewItemsAndGathersBursts()
        {
            var items = new System.Collections.ObjectModel.ObservableCollection<OvenModel>();
            // Changes within the 50 ms delay are expected as a single Changed event, and the model
            // is added after the tracker exists, so the tracker must pick up new items.
            using var tracker = new ChangeTracker(items, notifyDelay: 50);
            var raised = 0;
            tracker.Changed += (s, e) => Interlocked.Increment(ref raised);

            var model = new OvenModel();
            items.Add(model);
            model.Setpoint = 1;
            model.Setpoint = 2;
            // Waits up to 5 s for the first event, then 200 ms more, well past the delay, so that
            // a second event would be counted before the assertion.
            SpinWait.SpinUntil(() => Volatile.Read(ref raised) > 0, 5000);
            Thread.Sleep(200);

            Assert.Equal(1, raised);
        }

        [Fact]
        public void ProcessAll_WithHandlerGoesOnAfterFailure()
        {
            var done = new List<int>();
            var failed = new List<int>();

            // With a handler, the throw for 2 goes to the handler with its item and 3 is still
            // processed; without one, as in the last line, the exception reaches the caller.
            new[] { 1, 2, 3 }.ProcessAll(i => { if (i == 2) throw new InvalidOperationException(); done.Add(i); }, (i, e) => failed.Add(i));

            Assert.Equal(new[] { 1, 3 }, done);
            Assert.Equal(new[] { 2 }, failed);
            Assert.Throws<InvalidOperationException>(() => new[] { 2 }.ProcessAll(i => throw new InvalidOperationException()));
        }
    }
}
