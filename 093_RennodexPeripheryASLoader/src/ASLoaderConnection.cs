/*
 * Turns loader requests into byte frames and parses the frames that come back. Send, called by the
 * sequence player, advances State, builds a program through the compiler from DirectConnectionBase
 * and sends it; IsFree is the player's poll for whether the next step may go. Incoming frames
 * reach ConnectionCheckCadr, which restarts the watchdog, decodes state frames (first byte 0x04)
 * or configuration frames (0x01), and copies the busy and error flags into properties that raise
 * change notifications. AscConfig keeps requesting the configuration on a background worker until
 * a configuration frame sets HardConfig. Send, IsFree and ConnectionCheckCadr all lock on the
 * instance, so they never run at the same time on different threads.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using Rennodex.Analytic31.CommonClasses;
using Rennodex.Periphery.ASHS;
using Rennodex.Periphery.Connection;
using Rennodex.Periphery.SequencePlayer;
using Rennodex.PeripheryPlugin.Common;


namespace Rennodex.Periphery.ASLoader
{
    public class ASLoaderConnection : DirectConnectionBase
    {
        private readonly ASLoaderConfig _config;
        /// <summary>
        /// One instance is reused for every state frame and handed to OnStateCadr subscribers, so
        /// they should read it during the callback.
        /// </summary>
        private readonly HSStateCadr _sC = new HSStateCadr();
        /// <summary>
        /// Non-null while a configuration request loop is running; AscConfig checks it so a second
        /// loop is not started.
        /// </summary>
        private BackgroundWorker _configBg;
        private HSConfigCadr _hardConfig;
        private HSError _error;
        public const string ErrorStr = "Error";
        private bool _isBlockingError;
        public const string IsBlockingErrorStr = "IsBlockingError";




        public ASLoaderConnection(Action<byte[]> send, ASLoaderConfig config, Action reset = null) : base(send, reset)
        {
            _config = config;
        }

        /// <summary>
        /// Called when the device disconnects: clearing HardConfig raises OnHardConfigChanged with
        /// null if a configuration was present, and the device is marked as not correct.
        /// </summary>
        public void ResetConfig()
        {
            HardConfig = null;
            SetDeviceCorrectness(() => false);
        }

        /// <summary>
        /// Returns at once if a loop is already running. Otherwise clears HardConfig, then on a
        /// background worker sends the single byte 0x01 and waits up to 5000 ms in 10 ms steps for
        /// ProcessHardConfigCadr to set HardConfig, resending until it does; there is no retry
        /// limit.
        /// </summary>
        public void AscConfig()
        {
            if (_configBg != null)
            {
                return;
            }

            HardConfig = null;
            _configBg = new BackgroundWorker();
            _configBg.DoWork += (sender, args) =>
            {
                while (HardConfig == null)
                {
                    SendData(new byte[] {0x01});
                    var sw = Stopwatch.StartNew();
                    while (sw.ElapsedMilliseconds < 5000 && HardConfig == null)
                    {
                        Thread.Sleep(10);
                    }
                }

                // Clearing the field lets a later AscConfig call start a new loop.
                _configBg = null;
            };

            _configBg.RunWorkerAsync();
        }

        public HSConfigCadr HardConfig
        {
            get => _hardConfig;
            set
            {
                var oldconfig = _hardConfig;
                _hardConfig = value;
                OnPropertyChanged("Config");
                // PropertyChanged is raised under the name Config on every set. Trace: null→null
                // returns; null→cfg or cfg→null raises OnHardConfigChanged; cfgA→cfgB raises
                // nothing here, which is why ProcessHardConfigCadr raises the event itself, so a
                // first configuration frame reaches subscribers twice.
                if (oldconfig == null && value == null)
                    return;
                if (oldconfig == null || value == null)
                    RaiseOnHardConfigChanged(value);
            }
        }

        /// <summary>
        /// Raised with every received frame whose first byte is not 0x04; ASLoaderDevice logs
        /// these.
        /// </summary>
        public event Action<byte[]> RawData;

        private void OnRawData(byte[] rData)
        {
            RawData?.Invoke(rData);
        }

        public event Action<HSStateCadr, byte[]> OnStateCadr;
        public void RaiseOnStateCadr(HSStateCadr cadr, byte[] rData)
        {
            OnStateCadr?.Invoke(cadr, rData);
        }

        public event Action<HSConfigCadr, byte[]> InitCadr;
        protected void OnInitCadr(HSConfigCadr cadr, byte[] rData)
        {
            InitCadr?.Invoke(cadr, rData);
        }

       

        /// <summary>
        /// Error and IsBlockingError notify under ErrorStr and IsBlockingErrorStr; ASLoaderDevice
        /// listens for exactly these names to report device errors.
        /// </summary>
        public HSError Error
        {
            get => _error;
            set => SetProperty(ref _error, value, ErrorStr);
        }

        public bool IsBlockingError
        {
            get => _isBlockingError;
            set => SetProperty(ref _isBlockingError, value, IsBlockingErrorStr);
        }


        /// <summary>
        /// Entry point for every frame from the wrapper; the first byte selects the kind of frame,
        /// so an empty array throws on cadr[0].
        /// </summary>
        public void ConnectionCheckCadr(byte[] cadr)
        {
            lock (this)
            {
                lock (_watchDogTimer)
                {
                    // Any frame counts as a sign of life, so the watchdog is restarted before the
                    // frame is decoded.
                    _watchDogTimer.Restart();
                }

                if (cadr[0] == 0x04)
                {
                    _sC.GetDataFrom(cadr);
                    RaiseOnStateCadr(_sC, cadr);
                }
                else if (cadr[0] == 0x01)
                {
                    // Configuration frames return early, leaving LastState, IsBusy and the error
                    // properties untouched.
                    ProcessHardConfigCadr(cadr);
                    OnRawData(cadr);
                    return;
                }
                else if (cadr[0] != 0x04)
                {
                    OnRawData(cadr);
                }

                // For frames other than 0x04 and 0x01 these values come from the last decoded
                // state frame, because _sC was not updated.
                LastState = _sC.State;

                IsBusy = _sC.IsBusy;
                Error = _sC.Error;
                IsBlockingError = _sC.IsBlockingError;


                if (IsBusy && IsSameState() && _calcPing)
                {
                    _calcPing = false;
                }

                // When the device reports an error and IsStateSync holds, the player passed to
                // Start is stopped and the reference dropped, so later frames do not stop it
                // again; RunCommand then sees the error once playing ends.
                if (Error != HSError.NoAnyError && IsStateSync() && _player != null)
                {
                    _player.Stop(false);
                    _player = null;
                }
            }
        }

 
        public event Action<HSConfigCadr> OnHardConfigChanged;
        private void ProcessHardConfigCadr(byte[] cadr)
        {
            var cfg = new HSConfigCadr();
            cfg.GetDataFrom(cadr);
            HardConfig = cfg;
            SetDeviceCorrectness(() => cfg.SamplerType == 15);
            RaiseOnHardConfigChanged(HardConfig);
        }

        private void RaiseOnHardConfigChanged(HSConfigCadr config)
        {
            OnHardConfigChanged?.Invoke(config);
        }


        /// <summary>
        /// Called by the player for each queued object. It records the object and restarts _sw,
        /// which IsFree uses for its 5-second timeout. ResetProgramElement and ASLProgramElement
        /// advance State and send a compiled program tagged with the new state; ResetErrorElement
        /// sends the single byte 2 directly; any other object is ignored.
        /// </summary>
        public override void Send(SeqObject obj)
        {
            lock (this)
            {
                _lastObj = obj;
                _sw.Restart();
                if (obj is ResetProgramElement)
                {
                    State++;
                    _compiler.StartSequence(true);
                    _compiler.Reset();
                    Log("RESET");
                    _compiler.SetState((int)State);
                }
                else if (obj is ResetErrorElement)
                {
                    SendData(new byte[] { 2 });
                    Log("Reset error");
                    return;
                }
                else if (obj is ASLProgramElement element)
                {
                    State++;
                    _compiler.StartSequence(true);
                    _compiler.SetState((int)State);
                    // Each command compiles to one move between vial and incubator for the given
                    // sampler followed by MoveCassete(0): LoadSampler goes vial to incubator,
                    // UnloadSampler incubator to vial; any other command throws PeripheryException
                    // before anything is sent.
                    switch (element.Command)
                    {
                        case ASLoaderCommand.LoadSampler:
                            _compiler.MoveVialToIncubator(element.VialNumber, element.SamplerNumber);
                            _compiler.MoveCassete(0);
                            break;
                        case ASLoaderCommand.UnloadSampler:
                            _compiler.MoveIncubatorToVial(element.SamplerNumber, element.VialNumber);
                            _compiler.MoveCassete(0);
                            break;
                        default:
                            throw new PeripheryException("Неизвестная команда " + element.Command.ToString());
                    }
                }
                else return;
                


                SendMethod(_compiler.Finish());
            }
        }

        /// <summary>
        /// Returns true only when IsStateSync holds and Error is NoAnyError. Every sync restarts
        /// _sw; while out of sync, if the device is not busy and more than 5000 ms have passed
        /// since the last send or sync, Repeat is called and false returned.
        /// </summary>
        public bool IsFree()
        {
            lock (this)
            {
                var sync = IsStateSync();
                if (sync)
                {
                    _sw.Restart();
                }
                else if (!IsBusy && _sw.ElapsedMilliseconds > 5000)
                {
                    Repeat();

                    return false;
                }

                return sync && Error == HSError.NoAnyError;
            }
        }

        /// <summary>
        /// Registers the player that a device error may stop and clears the last sent object; the
        /// watchdog is started only if it is not already running, after which each frame restarts
        /// it.
        /// </summary>
        public override void Start(Player player)
        {
            _player = player;
            _lastObj = null;
            if (!_watchDogTimer.IsRunning)
            {
                _watchDogTimer.Start();
            }
        }


    }   
}
