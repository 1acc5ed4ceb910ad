using Rennodex.Panel.Common;
using Rennodex.Panel.ProxyModel;
namespace Rennodex.ModBusServer.Model.Proxy
{
    /// <summary>
    /// Класс-представление для сохранения информации
    /// о состоянии ModBusPanelParam в момент от запуска программы до закрытия.
    /// </summary>
    public class ModBusPanelParamProxy : ModBusParamProxy
    {
        /// <summary>
        /// Количество значений
        /// </summary>
        public int ValuesCount { get; set; }

        /// <summary>
        /// Значения
        /// </summary>
        public string[] ValueStr { get; set; }

        /// <summary>
        /// Proxy параметра панели
        /// </summary>
        public ParamProxy ParamProxy { get; set; }

        /// <summary>
        /// Type details of the panel parameter along with its ParamId.
        /// </summary>
        public Panel.PanelParamType ParamType { get; set; }
        public Panel.PanelParamValueType ValueType { get; set; }
        public ParamId ParamId { get; set; }
    }
}
