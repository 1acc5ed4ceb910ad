using Rennodex.ModBusServer.Model.Panel;

namespace Rennodex.ModBusServer.Model.Proxy
{
    /// <summary>
    /// Класс proxy для ModBusSampleInfoParam
    /// </summary>
    public class ModBusSampleInfoParamProxy : ModBusParamProxy
    {
        /// <summary>
        /// Тип параметра
        /// </summary>
        public SampleInfoParamType ParamType { get; set; }

        /// <summary>
        /// Канал
        /// </summary>
        public int StartChannel { get; set; }

        /// <summary>
        /// Значение параметра
        /// </summary>
        public object Value { get; set; }
    }
}
