/*
 * Runs a Modbus TCP server on port 502 and forwards each request to the remote WCF client
 * registered under the request's slave id. ModBusServiceManager lazily builds one ModBusService
 * and its WCF host. For each Modbus function a handler logs the request, then
 * ProcessModBusFunction converts it to WCF arguments. It invokes the matching callback on the
 * registered client and copies the reply back into the same request object. Registrations live in
 * a dictionary from device number to callback channel, locked on the dictionary itself, and
 * channels that are no longer open are pruned during most removals. Active serial ports from the
 * config file are bridged to the local Modbus port, so serial masters reach the same server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using Rennodex.ModBus;
using Rennodex.ModBus.Helpers;
using Rennodex.ModBusWcfServer.Helpers;
using Rennodex.Converter.Logger;
using Rennodex.Wcf;

namespace Rennodex.ModBusWcfServer
{
    public class ModBusServiceManager
    {
        #region Constructors + R4T

        /// <summary>
        /// Building the service starts the Modbus listener and opens any configured serial proxies.
        /// </summary>
        private ModBusServiceManager()
        {
            _modBusService = new ModBusService();
            _wcfServer = new WcfServer<IModBusService, ModBusService>(_modBusService, ServerEndpointName);
        }
        #endregion

        #region [Properties]

        public WcfServer<IModBusService, ModBusService> Server
        {
            get { return _wcfServer; }
        }

        public static ModBusServiceManager Instance
        {
            // Created on first access; the check and assignment are not under a lock.
            get { return _instance ?? (_instance = new ModBusServiceManager()); }
        }

        public ModBusService Service
        {
            get { return _modBusService; }
        }
        #endregion

        #region [Fields]

        private const string ServerEndpointName = "ModBusService";
        private readonly WcfServer<IModBusService, ModBusService> _wcfServer;
        private readonly ModBusService _modBusService;
        private static ModBusServiceManager _instance;
        #endregion
    }

    /// <summary>
    /// Pairs a client's callback channel with the string id it supplied, so a client that
    /// re-registers or unregisters can be found by id whatever number it held.
    /// </summary>
    internal class IdClient
    {
        #region [Public Methods]

        #region Constructors + R4Target

        public IdClient(IModBusServiceClient client, string id)
        {
            Id = id;
            Client = client;
        }
        #endregion
        #endregion

        #region [Public Properties]

        public IModBusServiceClient Client { get; private set; }

        public ICommunicationObject CommunicationClient
        {
            // Callback channels returned by WCF implement ICommunicationObject, which exposes
            // their state, Close, Abort and the Faulted event.
            get { return (ICommunicationObject)Client; }
        }

        public string Id { get; private set; }
        #endregion
    }

    /// <summary>
    /// One instance serves every call, and calls may run on several threads at once, which is why
    /// every access to _clients takes a lock.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ModBusService : IModBusService
    {
        #region [Public Methods]

        #region Constructors + R4Target

        public ModBusService()
        {
            // Listens on all local interfaces at the standard Modbus TCP port.
            var p = new Server {Ip = IPAddress.Any, Port = ModBusServerPort};
            _modBus = new ModBus.ModBus(p);
            _modBus.OnReadCoils += OnReadCoils;
            _modBus.OnReadHoldingRegisters += OnReadHoldingRegisters;
            _modBus.OnReadInputRegisters += OnReadInputRegisters;
            _modBus.OnReadInputStatus += OnReadInputStatus;
            _modBus.OnWriteMultipleCoils += OnWriteMultipleCoils;
            _modBus.OnWriteMultipleRegisters += OnWriteMultipleRegisters;
            _modBus.OnWriteSingleCoil += OnWriteSingleCoil;                        
            _modBus.OnWriteSingleRegister += OnWriteSingleRegister;
            // Runs after the handlers are attached, so requests relayed from serial ports are
            // already served.
            CreateComProxy();
        }
        #endregion
        #endregion

        #region [Private Methods]

        private void CreateComProxy()
        {
            // Load does not throw; on a config error it returns an empty list and no proxy is
            // made.
            var ports = ComPorts.Load().Where(cp => cp.IsActive);
            foreach (var comPort in ports)
            {
                // Each serial port is bridged to this process's own Modbus listener over loopback.
                var proxy = new ComToTcpProxy(comPort, new IPEndPoint(IPAddress.Loopback, ModBusServerPort));
                _ports.Add(proxy);
            }
        }

        private void OnWriteSingleRegister(object sender, ModBusReadWriteEventArgs e)
        {
            EventsLogger.Debug(this, string.Format("WriteSingleRegister Address={1}, DeviceId = {0}", e.DeviceId, e.Address));
            ProcessModBusFunction(e, (IModBusServiceClient client, ref ModBusWcfEventArgs wcfEventArgs) => client.WriteSingleRegister(ref wcfEventArgs));                                    
        }

        private void OnWriteSingleCoil(object sender, ModBusReadWriteEventArgs e)
        {
            EventsLogger.Debug(this, string.Format("WriteSingleCoil Address={1}, DeviceId = {0}", e.DeviceId, e.Address));
            ProcessModBusFunction(e, (IModBusServiceClient client, ref ModBusWcfEventArgs wcfEventArgs) => client.WriteSingleCoil(ref wcfEventArgs));
        }

        private void OnWriteMultipleRegisters(object sender, ModBusReadWriteEventArgs e)
        {
            EventsLogger.Debug(this, string.Format("WriteMultipleRegisters Address={1}, Quantity={2}, DeviceId = {0}", e.DeviceId, e.Address, e.Quantity));
            ProcessModBusFunction(e, (IModBusServiceClient client, ref ModBusWcfEventArgs wcfEventArgs) => client.WriteMultipleRegisters(ref wcfEventArgs));
        }

        private void OnWriteMultipleCoils(object sender, ModBusReadWriteEventArgs e)
        {
            EventsLogger.Debug(this, string.Format("WriteMultipleCoils Address={1}, Quantity={2}, DeviceId = {0}", e.DeviceId, e.Address, e.Quantity));
            ProcessModBusFunction(e, (IModBusServiceClient client, ref ModBusWcfEventArgs wcfEventArgs) => client.WriteMultipleCoils(ref wcfEventArgs));
        }

        private void OnReadInputStatus(object sender, ModBusReadWriteEventArgs e)
        {
            EventsLogger.Debug(this, string.Format("ReadInputStatus Address={1}, Quantity={2}, DeviceId = {0}", e.DeviceId, e.Address, e.Quantity));
            ProcessModBusFunction(e, (IModBusServiceClient client, ref ModBusWcfEventArgs wcfEventArgs) => client.ReadInputStatus(ref wcfEventArgs));
        }

        private void OnReadInputRegisters(object sender, ModBusReadWriteEventArgs e)
        {
            EventsLogger.Debug(this, string.Format("ReadInputRegisters Address={1}, Quantity={2}, DeviceId = {0}", e.DeviceId, e.Address, e.Quantity));
            ProcessModBusFunction(e, (IModBusServiceClient client, ref ModBusWcfEventArgs wcfEventArgs) => client.ReadInputRegisters(ref wcfEventArgs));            
        }

        private void OnReadHoldingRegisters(object sender, ModBusReadWriteEventArgs e)
        {
            EventsLogger.Debug(this, string.Format("ReadHoldingRegisters Address={1}, Quantity={2}, DeviceId = {0}", e.DeviceId, e.Address, e.Quantity));
            ProcessModBusFunction(e, (IModBusServiceClient client, ref ModBusWcfEventArgs wcfEventArgs) => client.ReadHoldingRegisters(ref wcfEventArgs));            
        }

        private void OnReadCoils(object sender, ModBusReadWriteEventArgs e)
        {
            EventsLogger.Debug(this, string.Format("ReadCoils Address={1}, Quantity={2}, DeviceId = {0}", e.DeviceId, e.Address, e.Quantity));
            ProcessModBusFunction(e, (IModBusServiceClient client, ref ModBusWcfEventArgs wcfEventArgs) => client.ReadCoils(ref wcfEventArgs));
        }        

        /// <summary>
        /// Forwards one Modbus request to the client registered under its DeviceId. With no client,
        /// the request gets DeviceFailure (4). Otherwise the request is converted to a fresh WCF
        /// argument object and the callback runs on the remote client, blocking until it replies.
        /// The reply is copied field by field into the same request object the Modbus layer holds.
        /// Example: the client sets Error = 2, and ModBusException becomes 2 (IllegalDataAddress).
        /// </summary>
        private void ProcessModBusFunction(ModBusReadWriteEventArgs modBusReadWriteEventArgs, ModBusAction modBusAction)
        {
            var client = GetClient(modBusReadWriteEventArgs.DeviceId);
            try
            {
                if (client == null)
                {
                    EventsLogger.Info(this, string.Format("Обращение к SlaveId = {0}, SlaveId = {0} не зарегистрирован.", modBusReadWriteEventArgs.DeviceId));
                    modBusReadWriteEventArgs.ModBusException = (byte)ModBusError.DeviceFailure;
                    return;
                }
                // Left null so the helper creates a new object rather than reusing one.
                ModBusWcfEventArgs eventArgs = null;
                modBusReadWriteEventArgs.ToWcfEventArgs(ref eventArgs);                
                modBusAction(client.Client, ref eventArgs);
                // The target is non-null here, so the helper overwrites the existing request
                // object in place and does not replace it.
                eventArgs.ToModBusReadWriteEventArgs(ref modBusReadWriteEventArgs);
                EventsLogger.Debug(this, string.Format("Func Ok, Error = {0}", modBusReadWriteEventArgs.ModBusException));
            }
            catch (Exception ex)
            {
                // Any failure, such as a timeout or a dead channel, answers the master with
                // SlaveDeviceBusy (6). It also drops the registration so later requests get
                // DeviceFailure until the client registers again.
                modBusReadWriteEventArgs.ModBusException = (byte) ModBusError.SlaveDeviceBusy;
                RemoveClient(modBusReadWriteEventArgs.DeviceId);

                if (client != null && client.CommunicationClient != null)
                {
                    // Only an open channel is aborted; a faulted one is already removed through
                    // ClientFaulted.
                    if (client.CommunicationClient.State == CommunicationState.Opened)
                    {
                        client.CommunicationClient.Abort();
                    }
                }

                EventsLogger.Error(this, ex, "{0DD2A030-E638-47A9-8DEA-FAD409CB5AEB}");
            }
        }

        /// <summary>
        /// Binds the caller's callback channel to a device number. The whole method runs under the
        /// lock. Any entry with the same id, and every entry whose channel is not open, is removed
        /// first. That removal happens even when the number is then refused as below 1. A number
        /// held by an open channel is refused; a stale holder is closed and replaced.
        /// </summary>
        public bool RegisterDevice(int number, string id)
        {
            lock (_clients)
            {
                try
                {
                    var newDevice = new IdClient(OperationContext.Current.GetCallbackChannel<IModBusServiceClient>(), id);
                    // Monitor locks are re-entrant, so RemoveClient can lock _clients again while
                    // it is held here.
                    RemoveClient(newDevice.Id);
                    if (number < 1)
                    {
                        return false;
                    }

                    IdClient device;
                    if (_clients.TryGetValue(number, out device))
                    {
                        var state = device.CommunicationClient.State;
                        if (state == CommunicationState.Opened)
                        {
                            EventsLogger.Info(this, string.Format("Неудачная попытка зарегистрировать SlaveId = {0}, SlaveId = {0} занят.", number));
                            return false;
                        }
                        // Close on a faulted channel can throw; the catch below would then log it
                        // and return false.
                        device.CommunicationClient.Close();                                                                                
                        _clients.Remove(number);
                    }
                    _clients[number] = newDevice;
                    // Removing the handler before adding it keeps it from being attached twice
                    // when the same channel registers again.
                    newDevice.CommunicationClient.Faulted -= ClientFaulted;
                    newDevice.CommunicationClient.Faulted += ClientFaulted;
                    EventsLogger.Info(this, string.Format("Зарегистрирован SlaveId = {0}.", number));
                    return true;
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex, "{F752AEE5-1EF4-45AB-BA7A-3730CF6B87E4}");
                    return false;
                }
            }
        }

        /// <summary>
        /// Removes by id only; deviceNumber is used just in the log message. Locking is left to
        /// RemoveClient.
        /// </summary>
        public void UnRegisterDevice(int deviceNumber, string id)
        {
            try
            {
                RemoveClient(id);                
                EventsLogger.Info(this, string.Format("Удаление SlaveId = {0}.", deviceNumber));                
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{6745133D-3234-4AFC-B879-E96A1FDD04AB}");    
            }
        }

        public int[] GetRegisteredDevices()
        {
            lock (_clients)
            {
                // Returns a copy, so callers can enumerate it while registrations change.
                return _clients.Keys.ToArray();
            }
        }

        /// <summary>
        /// Raised by a callback channel that faulted; the sender is that channel, so every entry
        /// bound to it is removed.
        /// </summary>
        private void ClientFaulted(object sender, EventArgs e)
        {
            var client = sender as IModBusServiceClient;
            if (client == null)
            {
                return;
            }
            // GetClientId gives 0 when the channel is not registered, and 0 is never a registered
            // number.
            EventsLogger.Info(this, "Client SlaveId={0} Faulted", GetClientId(client));
            RemoveClient(client);
        }

        /// <summary>
        /// Also prunes every non-open channel before matching by reference.
        /// </summary>
        private void RemoveClient(IModBusServiceClient client)
        {
            lock (_clients)
            {
                try
                {
                    CleanUpClients();
                    // Materialized first because the dictionary cannot be changed while it is
                    // being enumerated.
                    var foundClients = _clients.Where(p => p.Value.Client == client).ToArray();
                    foreach (var clientObj in foundClients)
                    {
                        _clients.Remove(clientObj.Key);
                    }
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex, "{F28B423E-F4D0-4A82-930C-B8501E7CF32C}");
                }
            }
        }

        /// <summary>
        /// Removes by key; a missing number is a no-op, and the byte id widens to the int key.
        /// </summary>
        private void RemoveClient(byte deviceId)
        {
            try
            {
                lock (_clients)
                {
                    _clients.Remove(deviceId);
                }
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{B88809AF-4778-41DD-8622-3F93D1E3A59D}");
            }
        }

        /// <summary>
        /// Removes every entry carrying this id after first pruning non-open channels.
        /// </summary>
        private void RemoveClient(string id)
        {
            lock (_clients)
            {
                try
                {
                    CleanUpClients();                    
                    var foundClients = _clients.Where(p => p.Value.Id == id).ToArray();
                    foreach (var clientObj in foundClients)
                    {
                        _clients.Remove(clientObj.Key);                        
                    }
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex, "{EB66FB48-6F1C-4F60-AC4A-F7E25A989407}");
                }
            }
        }

        /// <summary>
        /// Drops every entry whose channel state is anything other than Opened, for example
        /// Created, Closing, Closed or Faulted.
        /// </summary>
        private void CleanUpClients()
        {
            lock (_clients)
            {
                try
                {
                    var notValidIdClients = _clients.Where(p => p.Value.CommunicationClient.State != CommunicationState.Opened).ToArray();
                    foreach (var notValidClientObj in notValidIdClients)
                    {
                        _clients.Remove(notValidClientObj.Key);
                    }
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex, "{9353211C-31FD-45A7-86BF-7E435AD7DC36}");
                }
            }
        }

        private IdClient GetClient(int deviceNumber)
        {
            lock (_clients)
            {
                IdClient res;
                var findRes = _clients.TryGetValue(deviceNumber, out res);
                // Null means the number is not registered; ProcessModBusFunction maps that to
                // DeviceFailure.
                return findRes ? res : null;
            }
        }

        private int GetClientId(IModBusServiceClient client)
        {
            try
            {
                lock (_clients)
                {
                    // When nothing matches, FirstOrDefault yields a default pair, whose key is 0.
                    var res = _clients.FirstOrDefault(p => Equals(p.Value.Client, client));
                    return res.Key;
                }
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{B0E3F4DF-CE2D-438F-840B-5765CE38C5A4}");
                return -1;
            }
        }
        #endregion

        #region [Fields]

        /// <summary>
        /// The standard Modbus TCP port, shared by the listener and the serial proxies.
        /// </summary>
        private const int ModBusServerPort = 502;

        private readonly ModBus.ModBus _modBus;

        /// <summary>
        /// Key is the Modbus device number that clients register under and requests address.
        /// </summary>
        private readonly Dictionary<int, IdClient> _clients = new Dictionary<int, IdClient>();
        /// <summary>
        /// Holds the serial proxies for the lifetime of the service.
        /// </summary>
        private readonly List<ComToTcpProxy> _ports = new List<ComToTcpProxy>();
        #endregion
    }
}
