using System.Text.Json.Serialization;
using Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.Component;
using Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.ChromatogramProperty;
using Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.GlobalError;
using Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.PanelParam;
using Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.Report;

namespace Rennodex.AnalogTransmitter.NetCore.ProxyModel.Channels
{
    /// <summary>
    /// Базовый прокси канала
    /// </summary>
    [JsonPolymorphic]
    [JsonDerivedType(typeof(AnalogDeviceChannelProxy), nameof(AnalogDeviceChannelProxy))]
    [JsonDerivedType(typeof(DigitalDeviceChannelProxy), nameof(DigitalDeviceChannelProxy))]
    [JsonDerivedType(typeof(OutputChannelProxy), nameof(OutputChannelProxy))]
    public class ChannelBaseProxy
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ChannelBaseProxy()
        {
            // Records the runtime class name, for example "OutputChannelProxy", so this string
            // always matches the JSON discriminator used for the same subclass.
            Type = GetType().Name;
        }

        /// <summary>
        /// Максимальное значение сигнала на входе\выходе канала
        /// </summary>
        public virtual double ScaleMax { get; set; }

        /// <summary>
        /// Минимальное значение сигнала на входе\выходе канала
        /// </summary>
        public virtual double ScaleMin { get; set; }

        /// <summary>
        /// Настройки провайдера данных
        /// </summary>
        public string DataProviderSettings { get; set; }

        /// <summary>
        /// Идентификатор провайдера данных
        /// </summary>
        public string DataProviderId { get; set; }

        /// <summary>
        /// Настройки провайдера данных компонента
        /// </summary>
        public ComponentProviderSettings ComponentProviderSettings { get; set; }

        /// <summary>
        /// Настройки провайдера данных хроматограмм
        /// </summary>
        public ChromatogramPropertyProviderSettings ChromatogramPropertyProviderSettings { get; set; }

        /// <summary>
        /// Настройки провайдера данных отчетов
        /// </summary>
        public ReportProviderSettings ReportProviderSettings { get; set; }

        /// <summary>
        /// Настройки провайдера данных панельных параметров
        /// </summary>
        public PanelParamProviderSettings PanelParamProviderSettings { get; set; }

        /// <summary>
        /// настройки провайдера данных GlobalErrorStore
        /// </summary>
        public GlobalErrorDataProviderSettings GlobalErrorDataProviderSettings { get; set; }

        /// <summary>
        /// номер канала
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// Комментарий
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// уникальный идентификатор
        /// </summary>
        public string Id { get; set; }
        
        /// <summary>
        /// тип проксируемого канала
        /// </summary>
        public string Type { get; set; }
    }
}
