/*
 * Plugin entry point for this device. It decides whether incoming data belongs to the device and
 * creates the device and settings objects. It also supplies the name, icon, id, default connection
 * parameters and vial information string.
 */
using Rennodex.Analytic31.CommonClasses;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Periphery.Connection;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Rennodex.Periphery.PyrolyticEvaporator
{
    public class Plugin : Panel.Peripheral.Common.IDirectConnectedPlugin, Panel.Peripheral.Common.ICustomVialPlugin
    {
        public const string ID = "Rennodex.Periphery.PyrolyticEvaporator";
        public static readonly string PluginName = Properties.Resources.Plugin_Name;
        
        /// <summary>
        /// Splits the data into frames with GetCadrs and logs each frame in hex. It returns true at
        /// the first frame whose first two bytes are 0x02 and 0x13. Frames shorter than two bytes
        /// are skipped, and a null or empty frame list returns false.
        /// </summary>
        public bool CheckSupport(byte[] data)
        {
            List<byte[]> lst = data.GetCadrs();
            if (lst != null && lst.Any())
            {
                foreach (byte[] d in lst)
                {
                    StaticLog.LogInfo("CheckSupport cadr='{0}' ({1})", Analytic31.CommonClasses.Utils.ToHexShort(d), ID);
                    if (d.Length > 1)
                    {
                        bool found = (d[0] == 0x02) && (d[1] == 0x13);
                        StaticLog.LogInfo("CheckSupport = '{0}' ({1}) ", found, ID);
                        if (found)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        public string Name
        {
            get { return PluginName; }
        }

        /// <summary>
        /// The new device is given the plugin's localized name.
        /// </summary>
        public Panel.Peripheral.Common.IPeripheralDevice GetPeripheralDevice(Panel.Peripheral.Common.IPeripheralCommunication communication, string deviceId)
        {
            return new PEDevice(communication, deviceId, Name);
        }

        /// <summary>
        /// The settings object is tied to the device passed in.
        /// </summary>
        public Panel.Peripheral.Common.IPeripheralSettings GetPeripheralSettings(Panel.Peripheral.Common.IPeripheralDevice device)
        {
            return new PESettings(device);
        }

        public string Icon
        {
            get { return Properties.Resources.Plugin_Icon; }
        }

        public string Id
        {
            get { return ID; }
        }

        /// <summary>
        /// Builds and serializes new connection parameters, with a fixed address and port, on every
        /// access.
        /// </summary>
        public string DefaultConnectionParameters => new ConnectionParameters { Address = (uint)IPAddress.Parse("192.168.127.254").Address, Port = 4001 }.Serialize();

        /// <summary>
        /// Gives the VialInfo text only for PESettings. Any other settings object gets an empty
        /// LocalizableString.
        /// </summary>
        public LocalizableString GetCurrentVialInfo(Panel.Peripheral.Common.IPeripheralSettings settings)
        {
            return (settings is PESettings) ? new LocalizableString(Properties.Resources.VialInfo, Ph.P()) : new LocalizableString();
        }
    }
}
