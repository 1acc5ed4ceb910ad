/*
 * Models the single ModBus slave panel. It holds persisted settings (active flag, slave address,
 * cache, id) and runtime state that is kept out of JSON and XML (registration, master clients,
 * server port and errors). Every property raises change notifications through SetProperty.
 * Connected sets IsConnected and queues GuardRegistration, which uses the injected RegisterFunc
 * and UnRegisterFunc to keep registration in step with IsActive. That loop ends once Disconnected
 * clears IsConnected, and Disconnected also resets the server state and the master client list to
 * their empty values.
 */
using System;
using System.Text.Json.Serialization;
using System.Threading;
using System.Xml.Serialization;
using Rennodex.Converter.Logger;
using Rennodex.DataManager.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.ModBusServer.Model
{
    /// <summary>
    /// ModBusSlave устройство/панель
    /// </summary>
    public class ModBusSlave:NotifyPropertyChanged
    {
        /// <summary>
        /// ModBusSlave ключ для сериализации
        /// </summary>
        public const string SettingsKey = "ModBusSlave";

        #region IsActive

        public const string IsActivePropertyName = "IsActive";

        private bool _isActive;

        #endregion

        #region SlaveId

        public const string SlaveIdPropertyName = "SlaveId";
        /// <summary>
        /// The default ModBus address is 0x02 until a stored value or a caller replaces it.
        /// </summary>
        private byte _slaveId = 0x02;

        #endregion

        #region Cashe

        public const string CachePropertyName = "Cache";

        private Cache _cache = new Cache();

        #endregion

        #region IsRegistered

        public const string IsRegisteredPropertyName = "IsRegistered";
        private bool _isRegistered;

        #endregion

        #region Id

        public const string IdPropertyName = "Id";
        /// <summary>
        /// Each new instance gets a fresh GUID as 32 hex digits without hyphens; a deserialized
        /// value replaces it.
        /// </summary>
        private string _id = Guid.NewGuid().ToString("N");

        #endregion

        #region MasterClients

        public const string MasterClientsPropertyName = "MasterClients";
        /// <summary>
        /// Starts as an empty array, so readers see null only if a caller assigns null through the
        /// property itself.
        /// </summary>
        private ModBusClientInfo[] _masterClients = [];

        #endregion

        #region ServerPort

        public const string ServerPortPropertyName = "ServerPort";

        private int _serverPort;

        #endregion

        #region ServerError

        public const string ServerErrorPropertyName = "ServerError";

        private string _serverError;

        #endregion

        #region ServerErrorMessage

        public const string ServerErrorMessagePropertyName = "ServerErrorMessage";

        private string _serverErrorMessage;

        #endregion

        #region IsConnected

        public const string IsConnectedPropertyName = "IsConnected";

        private bool _isConnected;

        #endregion


        #region Конструктор

        public ModBusSlave()
        {
        }
        #endregion

        #region Открытые свойства


        /// <summary>
        /// Панель активна (true-работать, false-не работать)
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                SetProperty(ref _isActive, value, IsActivePropertyName);
            }
        }

        /// <summary>
        /// Адрес панели/устройства в сети ModBus
        /// </summary>
        public byte SlaveId
        {
            get { return _slaveId; }
            set
            {
                // The old address is captured before the change because the slave was registered
                // under it and must be unregistered with that value.
                var oldValue = _slaveId;
                // Unregistration happens only when SetProperty returns true and the slave is
                // registered. If UnRegisterFunc returns true, IsRegistered becomes false; if it
                // returns false, IsRegistered stays true; with no delegate set, ?? true makes it
                // false. GuardRegistration then registers the new address on a later pass while
                // the slave is active.
                if (SetProperty(ref _slaveId, value, SlaveIdPropertyName) && IsRegistered)
                {
                    IsRegistered = !(UnRegisterFunc?.Invoke(oldValue) ?? true);
                }
            }
        }

        /// <summary>
        /// Кэшированные данные
        /// </summary>
        public Cache Cache
        {
            get { return _cache; }
            set { SetProperty(ref _cache, value, CachePropertyName); }
        }

        [JsonIgnore]
        [XmlIgnore]
        public bool IsRegistered
        {
            get { return _isRegistered; }
            set { SetProperty(ref _isRegistered, value, IsRegisteredPropertyName); }
        }

        /// <summary>
        /// Идентификатор панели/устройства
        /// </summary>
        public string Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value, IdPropertyName); }
        }

        #endregion
        #region Самоуправление

        public void Connected()
        {
            // IsConnected must be true before queuing, otherwise the loop's while condition fails
            // at once and the work item exits.
            IsConnected = true;
            PanelThreadHelper.QueueUserWorkItem(GuardRegistration);
        }

        public void Disconnected()
        {
            IsConnected = false;
            // Passing null resets ServerPort to 0 and both error strings to null.
            SetServerState(null);
            SetMasterClients(null);
        }

        #endregion
        #region Состояние с панели

        /// <summary>
        /// Задать список клиентов
        /// </summary>
        /// <param name="clients">Клиенты</param>
        public void SetMasterClients(ModBusClientInfo[] clients)
        {
            // A null list is replaced with an empty array.
            MasterClients = clients ?? [];
        }

        [JsonIgnore]
        [XmlIgnore]
        public ModBusClientInfo[] MasterClients
        {
            get { return _masterClients; }
            set { SetProperty(ref _masterClients, value, MasterClientsPropertyName); }
        }

        /// <summary>
        /// Задать состояние сервера
        /// </summary>
        /// <param name="state">Состояние</param>
        public void SetServerState(ModBusServerState state)
        {
            // The port is taken even from a failed state; only a null state gives 0.
            ServerPort = state?.Port ?? 0;
            ServerErrorMessage = (state == null) || state.IsWorking ? null : state.Message;
            // Errors are kept only while the server is not working. Example: IsWorking false with
            // Error null gives the name SocketError, and Message is passed as is. IsWorking true
            // clears both.
            ServerError = (state == null) || state.IsWorking ? null : state.Error ?? nameof(ErrorCode.SocketError);
        }

        [JsonIgnore]
        [XmlIgnore]
        public int ServerPort
        {
            get { return _serverPort; }
            set { SetProperty(ref _serverPort, value, ServerPortPropertyName); }
        }

        [JsonIgnore]
        [XmlIgnore]
        public string ServerError
        {
            get { return _serverError; }
            set { SetProperty(ref _serverError, value, ServerErrorPropertyName); }
        }

        [JsonIgnore]
        [XmlIgnore]
        public string ServerErrorMessage
        {
            get { return _serverErrorMessage; }
            set { SetProperty(ref _serverErrorMessage, value, ServerErrorMessagePropertyName); }
        }

        #endregion

        #region Регистрация

        /// <summary>
        /// Runs once a second while connected. It registers an active slave and unregisters an
        /// inactive one. An exception is logged and the loop goes on after the same wait.
        /// </summary>
        private void GuardRegistration()
        {
            // Both checks read IsActive anew on every pass, so toggling it from another thread
            // takes effect on the next pass, within about one second.
            while (IsConnected)
            {
                try
                {
                    //Пытаемся зарегистрировать
                    if (!IsRegistered && IsActive)
                    {
                        // With no RegisterFunc the result is false, so the attempt is repeated and
                        // logged on every pass.
                        IsRegistered = RegisterFunc?.Invoke(SlaveId) ?? false;
                        EventsLogger.Info(this, $"{(IsRegistered ? "Удачная" : "Неудачная")} попытка регистрации SlaveId = {SlaveId}.");
                    }

                    //Проверяет регистрацию
                    if (IsRegistered && !IsActive)
                    {
                        IsRegistered = !UnRegisterFunc(SlaveId);
                    }
                }
                catch (Exception exc)
                {
                    EventsLogger.Error(this, exc, "{D2162FDC-DFF8-4841-A836-3F51D46979F6}");
                }

                //Ждем секунду
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Settable only from outside; the delegate receives the slave address and returns whether
        /// registration succeeded.
        /// </summary>
        public Func<byte, bool> RegisterFunc { private get; set; }
        /// <summary>
        /// Returns true when unregistration succeeded; callers store the negation into
        /// IsRegistered.
        /// </summary>
        public Func<byte, bool> UnRegisterFunc { private get; set; }

        #endregion

        public bool IsConnected
        {
            get { return _isConnected; }
            set { SetProperty(ref _isConnected, value, IsConnectedPropertyName); }
        }
    }
}
