/*
 * Describes one peripheral kind. It accepts a device when the device's probe reply checks as an
 * answer for device number 13, and it builds AS3DUDevice instances. For each device it keeps a
 * method store and a sample-preparation store, keyed by the deviceId passed to
 * GetPeripheralDevice. GetPeripheralSettings reads those stores by the device's Id, so the lookup
 * throws KeyNotFoundException if no store exists under that Id. When any subscribed storage raises
 * Saving, the stores of every device are saved.
 */
namespace Rennodex.Periphery.AS3DU2Aux
{
    using System.Collections.Generic;
    using System.Linq;
    using Rennodex.Analytic31.CommonClasses;
    using Rennodex.Panel.Peripheral.Common;
    using Rennodex.PeripheryPlugin.Common;
    using Periphery.ASCommon;
    using AS2M;
    using AS3DU2;

    public class Plugin : IPeripheralPlugin
    {
        public const string ID = "Rennodex.Periphery.AS3DU2Aux";

        public const int DeviceNumber = 13;

        private readonly Dictionary<string, ASMethodStorage<AS3DU2.AS3DUMethod>> _methodStorage = new();

        private readonly Dictionary<string, ASSamplePreparationStorage<AS3DU.AS3DUSamplePreparation>>
            _samplePreparationStorage = new();

        public string Icon => AS3DU.Properties.Resources.Plugin_Icon;

        public string Name => AS3DU2.Properties.Resources.Plugin_Name;

        public string Id => ID;

        public bool CheckSupport(byte[] data)
        {
            // The device is supported only when Check returns ASAnswer.Answer; the decision is
            // logged with the data in hex.
            var result = AS3DU.AS3DUDevice.Check(data, DeviceNumber) == ASAnswer.Answer;
            StaticLog.LogInfo("CheckSupport data='{0}' result='{1}' ('{2}')", data.ToHexShort(), result, ID);
            return result;
        }

        public IPeripheralDevice GetPeripheralDevice(IPeripheralCommunication communication,
            string deviceId)
        {
            StaticLog.LogInfo("GetPeripheralDevice comminucation='{0}' deviceId='{1}' ('{2}')", communication, deviceId,
                ID);

            var storage = Subscribe(communication.Master.Storage);

            var device = new AS3DUDevice(communication, deviceId, Name, storage);

            // A repeated call with the same deviceId replaces the earlier stores. The callback
            // sets each item's Config to this device's Config.
            _methodStorage[deviceId] = new ASMethodStorage<AS3DU2.AS3DUMethod>(deviceId, storage,
                m => { m.Config = device.Config; });

            _samplePreparationStorage[deviceId] = new ASSamplePreparationStorage<AS3DU.AS3DUSamplePreparation>(
                deviceId, storage, m => { m.Config = device.Config; });

            device.SamplePreparationStorage = _samplePreparationStorage[deviceId];
            device.MethodStorage = _methodStorage[deviceId];

            return device;
        }

        public IPeripheralSettings GetPeripheralSettings(IPeripheralDevice device)
        {
            StaticLog.LogInfo("GetPeripheralSettings device='{0}' ('{1}')", device, ID);

            // The cast throws InvalidCastException if the device was not created by this plugin.
            var d = (AS3DUDevice)device;

            var result = new AS3DU2.AS3DUSettings(_methodStorage[d.Id],
                _samplePreparationStorage[d.Id])
            {
                Device = d
            };
  
            return result;
        }
        
        private IPeripheralStorage Subscribe(IPeripheralStorage storage)
        {
            // Removing the handler before adding it leaves a single handler, so repeated calls on
            // one storage don't save twice.
            storage.Saving -= StorageSaving;
            storage.Saving += StorageSaving;
            return storage;
        }
        
        private void StorageSaving(IPeripheralStorage obj)
        {
            // Iterating a snapshot keeps the loop valid if the dictionaries change during Save.
            // Stores of every device are saved, whichever storage raised the event.
            foreach (var keyValuePair in _methodStorage.ToArray())
                keyValuePair.Value.Save();

            foreach (var keyValuePair in _samplePreparationStorage.ToArray())
                keyValuePair.Value.Save();
        }
    }
}
