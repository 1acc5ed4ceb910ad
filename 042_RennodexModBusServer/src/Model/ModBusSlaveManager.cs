/*
 * Keeps one process-wide ModBusSlave. The first Run loads it from the aggregator profile's storage
 * under the ModBusSlave key, and it is written back as JSON whenever StoreManager raises
 * NeedStoreSettings. Later Run calls return the existing instance and ignore their profile
 * argument.
 */
using System;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;

namespace Rennodex.ModBusServer.Model
{
    /// <summary>
    /// Менеджер ModBusSlave
    /// </summary>
    public class ModBusSlaveManager
    {
        /// <summary>
        /// ModBusSlave ключ для сериализации
        /// </summary>
        private const string StorageKey = "ModBusSlave";
        private readonly AggregatorProfile _profile;

        #region Конструктор

        private ModBusSlaveManager(AggregatorProfile profile)
        {
            //Установим значения профиля
            _profile = profile;
            // Ties saving to the global store request, so the slave's settings are written
            // whenever that event is raised.
            StoreManager.NeedStoreSettings += _ => Save();
        }

        #endregion

        #region Static

        public static ModBusSlaveManager Run(AggregatorProfile profile)
        {
            if (Instance != null)
                return Instance;
            // Instance is assigned before loading, so a failed deserialization still leaves a
            // usable singleton.
            Instance = new ModBusSlaveManager(profile);
            try
            {
                var data = profile.Storage[StorageKey];
                // Null or empty text yields a default slave; otherwise the JSON is deserialized,
                // and any exception falls back to a default slave and is logged.
                Instance.ModBusSlave = string.IsNullOrEmpty(data) ? new ModBusSlave() : Serializer.JsonDeserializeFromString<ModBusSlave>(data);
            }
            catch (Exception e)
            {
                Instance.ModBusSlave = new ModBusSlave();
                EventsLogger.Error(nameof(ModBusSlaveManager), e, "{B9FBDC14-3FA9-4C9D-8814-061985ACF2AD}");
            }

            return Instance;
        }

        //Даем возможность обращаться к синглтону
        public static ModBusSlaveManager Instance { get; private set; }

        #endregion

        #region Открытые свойства

        public ModBusSlave ModBusSlave { get; private set; }

        #endregion

        #region Открытые методы

        /// <summary>
        /// Сохранить настройки
        /// </summary>
        public void Save()
        {
            // With no profile there is nowhere to write, so nothing is saved.
            if (_profile == null) return;
            _profile.Storage[StorageKey] = Serializer.JsonSerializeToString(ModBusSlave);
        }

        #endregion
    }
}
