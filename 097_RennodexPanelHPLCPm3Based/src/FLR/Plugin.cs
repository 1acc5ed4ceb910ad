using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.HPLC.Pm3Based.Properties;
using Rennodex.Panel.Plugin.Common;
using System.Collections.Generic;
using System.Net;

namespace Rennodex.Panel.HPLC.Pm3Based.FLR
{
    public class Plugin : IPlugin, IDevicePlugin, IPluginInfo, IPluginMetadata
    {
        /// <summary>
        /// Идентификатор плагина. Должен, также, совпадать с именем пространства имён, в котором находится плагин. 
        /// </summary>
        public const string Id = "Rennodex.Panel.HPLC.Pm3Based.FLR";

        /// <summary>
        /// Returns the same constant as the public Id, so the metadata and the plugin id always
        /// agree.
        /// </summary>
        string IPluginMetadata.Id => Id;

        /// <summary>
        /// Наименование плагина.
        /// </summary>
        public string Name => Resources.Plugin_Name_FLR;
        /// <summary>
        /// A new Instrument is created on every call, so two callers never share one instance.
        /// </summary>
        public IInstrument GetInstrument() => new Instrument();

        /// <summary>
        /// Иконка устройства в формате base64.
        /// </summary>
        public string PluginIcon { get; set; }
        /// <summary>
        /// Иконка устройства в формате SVG.
        /// </summary>
        public string PluginSvg { get; set; }
        /// <summary>
        /// Параметры подключения по умолчанию в формате Json.
        /// </summary>
        public string DefaultConnectionParameters
            => Serializer.SerializeToStrig(new ConnectionParameters { Address = (uint)IPAddress.Parse("10.10.10.40").Address, Port = 4242 });

        public IEnumerable<ConnectionType> SupportedConnectionTypes
        {
            get 
            {
                // ERNM3Net is the only connection type offered.
                yield return ConnectionType.ERNM3Net;
            }
        }

        public DeviceType DeviceType { get; set; }

        public InstrumentCategory InstrumentCategory => InstrumentCategory.UV;
    }
}
