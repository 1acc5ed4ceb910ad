/*
 * Flat JSON shape of ModBusSlave, with helpers that fill it from a slave and apply its editable
 * fields back.
 */
using System.Text.Json.Serialization;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.ModBusServer.Model.Proxy
{
    public class ModBusSlaveProxy
    {
        public bool IsRegistered { get; set; }
        public bool IsConnected { get; set; }
        public bool IsActive { get; set; }
        public int SlaveId { get; set; }
        public ModBusClientInfo[] MasterClients { get; set; } = [];
        public int ServerPort { get; set; }
        /// <summary>
        /// Written even when null, overriding any global ignore-null option, so clients always
        /// receive the key.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        public string ServerError { get; set; }
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        public string ServerErrorMessage { get; set; }
    }

    public static class ModBusSlaveProxyHelper
    {
        public static ModBusSlaveProxy ToProxy(this ModBusSlave source, ModBusSlaveProxy target = null)
        {
            if (target == null)
            {
                target = new ModBusSlaveProxy();
            }
            // CopyTo decides which properties are copied; the target is filled in place and
            // returned.
            source.CopyTo(target);
            return target;
        }
        public static ModBusSlave ToSlave(this ModBusSlaveProxy source, ModBusSlave target)
        {
            // Only SlaveId and IsActive are applied. The int is cast to byte, so in the default
            // unchecked context 258 becomes 2. Changing SlaveId of a registered slave unregisters
            // it through the slave's setter.
            target.SlaveId = (byte)source.SlaveId;
            target.IsActive = source.IsActive;
            return target;
        }
    }
}
