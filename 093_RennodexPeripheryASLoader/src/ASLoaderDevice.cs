/*
 * Drives the loader as a blocking device: LoadSampler and UnloadSampler queue one
 * ASLProgramElement on a sequence player, wait for the loader to be free, play it, poll until
 * playing ends, and turn the player state and device error into a LoaderWorkResult. Received bytes
 * go from Instrument to Wrapper.Recive, frames from Wrapper.OnData go to
 * ASLoaderConnection.ConnectionCheckCadr, and sent frames travel back through Wrapper.Send to
 * Instrument.SendData. Connection, wrapper and player are created lazily; the constructor touches
 * ASLoaderConnection so the chain is wired at once. Connecting requests the hardware
 * configuration, which then sets Config and the Version parameter; disconnecting clears it and
 * stops a running command.
 */
using Rennodex.Analytic31.CommonClasses;
using Rennodex.Periphery.ASHS;
using Rennodex.Periphery.Connection;
using Rennodex.Periphery.SequencePlayer;
using Rennodex.PeripheryPlugin.Common;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;

namespace Rennodex.Periphery.ASLoader
{
    public class ASLoaderDevice : BasePeripheralDeviceLogging
    {
        public const int DeviceNumber = 15;
        private ASLoaderConnection _asLoaderConnection;

        /// <summary>
        /// Hex text of the previous state frame, compared with the next one to collapse repeated
        /// identical state lines in the log.
        /// </summary>
        private string _lastStateCadr;
        internal ASLoaderDevice()
        {
            Config = new ASLoaderConfig();

            Instrument = CreateInstrument();
            // Reading the property creates the connection, which in turn creates the wrapper and
            // the player and hooks them together; the value itself is discarded.
            var tt = ASLoaderConnection;
            StaticLog.LogInfo("Create ASLoaderDevice");
            // Id starts as the plugin ID; ConnectedStateChanged appends the address and port on
            // the first connection only, in the form ID_address+port.
            Id = Plugin.ID;
        }

        /// <summary>
        /// Raised for each device error other than NoAnyError with the blocking flag, the localized
        /// error text and the current vial number as the only argument.
        /// </summary>
        public event Action<bool, string, string[]> OnMessage;




        #region Instrument

        public Instrument Instrument { get; private set; }
        private Instrument CreateInstrument()
        {
            var i = new Instrument();
            i.ConnectedStateChanged += ConnectedStateChanged;
            i.OnDataReceived += OnDataReceived;
            return i;
        }

        /// <summary>
        /// The segment is copied into a new array before it is handed to the wrapper.
        /// </summary>
        private void OnDataReceived(ArraySegment<byte> obj)
        {
            Wrapper.Recive(obj.ToArray());
        }

        private void ConnectedStateChanged(object sender, EventArgs e)
        {
            if (Instrument.IsConnected)
            {
                if (Id == Plugin.ID)
                {
                    var info = Instrument.Tag as Aggregator.InstrumentInfo;
                    var p = info?.ConnectionParameters;
                    if (p != null)
                    {
                        var ip = new System.Net.IPAddress(p.Address);
                        var port = p.Port;
                        Id += $"_{ip}+{port}";
                    }
                }

                LogInfo2File("Устройство подключено!");
                // Starts the configuration request loop; Config, parameter creation and the
                // connection reset follow when OnHardConfigChanged delivers a configuration.
                ASLoaderConnection.AscConfig();
            }
            else
            {
                LogInfo2File("Устройство отключено!");
                ASLoaderConnection.ResetConfig();
                // A disconnect also aborts a command waiting in RunCommand, by setting IsStopped
                // and stopping the player.
                StopRunning();
            }
        }

        #endregion


        #region FirConfig

        public ASLoaderConfig Config { get; private set; }

        #endregion


        #region SpConnection
        public ASLoaderConnection ASLoaderConnection => _asLoaderConnection ?? (_asLoaderConnection = CreateConnection());

        private ASLoaderConnection CreateConnection()
        {
            var c = InitConnection();
            c.PropertyChanged += ASLoaderConnectionPropertyChanged;
            c.RawData += (bytes) => LogInfo2File("in<={0}", bytes.ToHexShort());
            c.DataSend += (bytes) => LogInfo2File("out=>{0}", bytes.ToHexShort());
            // The collapse condition compares this frame with _lastStateCadr, which is then set to
            // this frame for the next comparison.
            c.OnStateCadr += (cadr, bytes) =>
            {
                var cadrHexStr = bytes.ToHexShort();
                Log2FileCollapsedByCondition("ASLoader state",
                    () => cadrHexStr == _lastStateCadr,
                    "Info*",
                    "in<={0} Data:{1}",
                    cadr.ToLogString(),cadrHexStr);
                _lastStateCadr = cadrHexStr;
            };

            c.OnHardConfigChanged += config =>
            {
                // Null arrives when the configuration is cleared on disconnect; Config then keeps
                // its last values.
                if (config == null)
                {
                    return;
                }

                // Vial count and tray flag come from the hardware, replacing the default of 150
                // vials.
                Config.VialNumber = config.CountVials;
                Config.ThermoLotok = config.ThermostabilizedTray;


              
                CreateParams(config);

                ASLoaderConnection.Reset();

            };
            c.OnLog += (s) =>
            {
                LogInfo2File(s);
            };

            return c;
        }

        /// <summary>
        /// Adds one parameter per entry in Instrument.ParamInfos, always with number 1; AddParam
        /// returns an existing parameter when one is stored, so repeated configuration frames do
        /// not duplicate them. Only the parameter with id Version gets a measured value.
        /// </summary>
        private void CreateParams(HSConfigCadr hardConfig)
        {
            if (hardConfig == null)
                return;
            
            foreach (var paramInfo in Instrument.ParamInfos)
            {
                var p = Instrument.AddParam(paramInfo.Id.DeviceId, 1, paramInfo.Id.ParamId, (s, i, info, param) => new Panel.Common.Param(s, i, info, param, Instrument));
                if (p.Id.ParamId == "Version")
                {
                    p.Measured = hardConfig.VersionStr();
                }
            }
        }

        /// <summary>
        /// Wires the connection's output to the wrapper and the wrapper's frames to
        /// ConnectionCheckCadr, and gives the player the connection's Send and IsFree; RunCommand
        /// repeats Player.Init before each play.
        /// </summary>
        protected ASLoaderConnection InitConnection()
        {
            var c = new ASLoaderConnection(Wrapper.Send,Config);
            Wrapper.OnData += c.ConnectionCheckCadr;
            Player.Init(c.Send, c.IsFree);
            return c;
        }
        #endregion

        #region Wrapper

        private PanelConnectionWrapper Wrapper => _wrapper ?? (_wrapper = CreateWrapper());

        private PanelConnectionWrapper CreateWrapper()
        {
            return new PanelConnectionWrapper(Instrument.SendData);
        }

        #endregion




        #region Player

        private Player Player => _player ?? (_player = CreatePlayer());

        private Player CreatePlayer()
        {
            return new Player();
        }

        #endregion


        /// <summary>
        /// Reads _player directly; the constructor has already created it through InitConnection,
        /// so it is not null here.
        /// </summary>
        bool IsFreeDevice => !_player.IsPlaying && !ASLoaderConnection.IsBusy;

        /// <summary>
        /// Set by StopRunning and cleared at the start of each RunCommand; WaitFreeDevice gives up
        /// as soon as it is set.
        /// </summary>
        public bool IsStopped { get; set; }

        /// <summary>
        /// Ожидает освобождения загрузчика.
        /// </summary>
        protected bool WaitFreeDevice()
        {
            LogInfo2File("Ожидаем освобождения загрузчика...");
            // Polls every 100 ms with no timeout; only becoming free or a StopRunning call ends
            // the wait.
            while (!IsFreeDevice && !IsStopped)
            {
                Thread.Sleep(100);
            }
            if (IsStopped)
            {
                return false;
            }
            LogInfo2File("Устройство свободно");
            return true;
        }

        public LoaderWorkResult LoadSampler(int vial, int samplerNumber=1)
        {
            return RunCommand(new ASLProgramElement(vial, ASLoaderCommand.LoadSampler, samplerNumber));
        }

        public LoaderWorkResult UnloadSampler(int vial, int samplerNumber = 1)
        {
            return RunCommand(new ASLProgramElement(vial,ASLoaderCommand.UnloadSampler, samplerNumber));
        }




        /// <summary>
        /// Player.Stop receives whether the instrument is still connected; the lock keeps
        /// concurrent stop calls from interleaving.
        /// </summary>
        public void StopRunning()
        {
            lock (_stopLock)
            {
                IsStopped = true;
                if (Player.IsPlaying)
                {
                    Player.Stop(Instrument.IsConnected);
                }
            }
        }

        /// <summary>
        /// Vial of the latest command, used only as the argument passed with OnMessage.
        /// </summary>
        int currentVial;
        private readonly object _stopLock = new object();
        private Periphery.Connection.PanelConnectionWrapper _wrapper;
        private Player _player;

        /// <summary>
        /// Blocks the calling thread until the command ends, and the instance lock allows one
        /// command at a time. The player is stopped and the element enqueued before Init and Start,
        /// and Start registers the player with the connection so a device error can stop it.
        /// </summary>
        private LoaderWorkResult RunCommand(ASLProgramElement element)
        {
            lock (this)
            {
                currentVial = element.VialNumber;
                LogInfo2File(Periphery.ASLoader.Properties.Resources.ResourceManager.GetString("ASLoaderCommand_" + element.Command.ToString()), element.VialNumber, element.SamplerNumber);
                var workResult = new LoaderWorkResult{Success = true,Error = HSError.NoAnyError};
                IsStopped = false;
                // A StopRunning during the wait yields Success false with Error still NoAnyError.
                if (!WaitFreeDevice())
                {
                    workResult.Success = false;
                    return workResult;
                }

                Player.Stop(false);
                Player.Enqueue(element, true);
                Player.Init(ASLoaderConnection.Send, ASLoaderConnection.IsFree);

                ASLoaderConnection.Start(Player);
                Player.Play();
                while (Player.IsPlaying)
                {
                    Thread.Sleep(100);
                }

                // Outcomes: Stopped with no device error is success; any device error sends a
                // reset and is reported; player state Error without a device error is a failure
                // with NoAnyError; any other state falls through as success.
                if (Player.State == PlayerState.Stopped && _asLoaderConnection.Error == HSError.NoAnyError)
                {
                    LogInfo2File("Команда выполнена успешно!");
                    return workResult;
                }

                if (_asLoaderConnection.Error != HSError.NoAnyError)
                {
                    LogError2File("Не удалось выполнить команду. Сбрасываем ошибку.");
                    ASLoaderConnection.Send(new ResetErrorElement());
                    if (element.Command == ASLoaderCommand.UnloadSampler)
                    {
                        // On unload, Error22 and Error31 both come back as Error22 with Success
                        // left true.
                        if (_asLoaderConnection.Error == HSError.Error22 || _asLoaderConnection.Error == HSError.Error31)
                        {
                            workResult.Error = HSError.Error22;
                            return workResult;
                        }
                    }
                    workResult.Success = false;
                    workResult.Error = _asLoaderConnection.Error;
                    return workResult;
                }

                if (Player.State == PlayerState.Error)
                {
                    LogError2File("Выполнение команды прервано.");
                    workResult.Success = false;
                }

                return workResult;
            }
        }

        /// <summary>
        /// Reacts only to Error and IsBlockingError changes; both are logged, and for any error
        /// other than NoAnyError OnMessage gets the text looked up as HSError_ plus the enum name.
        /// </summary>
        private void ASLoaderConnectionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ASLoaderConnection.ErrorStr || e.PropertyName == ASLoaderConnection.IsBlockingErrorStr)
            {
                var connection = (ASLoaderConnection) sender;
                var currentError = connection.Error;
                var isBlocking = connection.IsBlockingError;
                LogError2File("Error={0}; Blocking error={1}",currentError, isBlocking);
                if (currentError == HSError.NoAnyError)
                {
                    return;
                }

                OnMessage?.Invoke(isBlocking, ASHS.Properties.Resources.ResourceManager.GetString("HSError_"+currentError.ToString()), new[] { currentVial.ToString() });
            }
        }

        public override string Id { get; protected set; }
    }

    /// <summary>
    /// Success false means the command was stopped or failed; Error can be set while Success stays
    /// true, as in the unload case of RunCommand.
    /// </summary>
    public class LoaderWorkResult
    {
        public bool Success;
        public HSError Error;
    }
}
