using System.Text.Json.Serialization;

namespace Rennodex.ModBusServer.Model.Proxy
{
    /// <summary>
    /// The JSON type tag is the class name; each new proxy subclass has to be listed here, or it
    /// cannot be serialized polymorphically.
    /// </summary>
    [JsonPolymorphic]
    [JsonDerivedType(typeof(ModBusPanelParamProxy), nameof(ModBusPanelParamProxy))]
    [JsonDerivedType(typeof(ModBusStartChannelParamProxy), nameof(ModBusStartChannelParamProxy))]
    [JsonDerivedType(typeof(ChromatographCommandParamProxy), nameof(ChromatographCommandParamProxy))]
    [JsonDerivedType(typeof(ModBusChromatogramComponentParamProxy), nameof(ModBusChromatogramComponentParamProxy))]
    [JsonDerivedType(typeof(ModBusChromatogramPropertyParamProxy), nameof(ModBusChromatogramPropertyParamProxy))]
    [JsonDerivedType(typeof(ModBusSampleInfoParamProxy), nameof(ModBusSampleInfoParamProxy))]
    [JsonDerivedType(typeof(SchedulerCommandParamProxy), nameof(SchedulerCommandParamProxy))]
    [JsonDerivedType(typeof(ModBusReportParamProxy), nameof(ModBusReportParamProxy))]
    [JsonDerivedType(typeof(GlobalErrorParamProxy), nameof(GlobalErrorParamProxy))]
    [JsonDerivedType(typeof(SchedulerManagementParamProxy), nameof(SchedulerManagementParamProxy))]
    public class ModBusParamProxy
    {
        /// <summary>
        /// Создать экземпляр класса <see cref="ModBusParamProxy"/>
        /// </summary>
        public ModBusParamProxy()
        {
            // Holds the name of the runtime type, so each subclass gets its own name.
            Type = GetType().Name;
        }

        /// <summary>
        /// Идентификатор параметра
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Адрес
        /// </summary>
        public ushort Address { get; set; }

        /// <summary>
        /// Пользовательское имя параметра
        /// </summary>
        public virtual string Name { get; set; }

        /// <summary>
        /// Корректность адреса
        /// </summary>
        public bool IsAddressCorrect { get; set; }

        /// <summary>
        /// Источник
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Длина(размер занимаемый в регистрах)
        /// </summary>
        public ushort Length { get; set; }

        /// <summary>
        /// Описание параметра. Для пользователя
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Тип параметра
        /// </summary>
        public string ParamTypeStr { get; set; }

        /// <summary>
        /// Комментарий
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// Тип обьекта
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Id плагина
        /// </summary>
        public string PluginId { get; set; }
    }
}
