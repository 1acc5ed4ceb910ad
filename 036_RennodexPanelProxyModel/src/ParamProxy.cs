/*
 * Flat, settable transfer shape of a parameter, filled by ParamHelper.CopyToParamProxy; the
 * instrument fields, PluginId, Format and IsConnected are set only when the owner is tagged with
 * an InstrumentInfo.
 */
namespace Rennodex.Panel.ProxyModel
{
    public class ParamProxy
    {
        public string Name { get; set; }

        public string DeviceName { get; set; }

        public string InstrumentName { get; set; }

        public string Id { get; set; }

        public string InfoId { get; set; }

        public string DeviceId { get; set; }

        public string DeviceSubId { get; set; }

        public string InstrumentId { get; set; }

        public int InstrumentIndex { get; set; }

        public int DeviceNumber { get; set; }

        public bool Wrong { get; set; }

        public object Measured { get; set; }

        public object Controlled { get; set; }

        /// <summary>
        /// Like Measured and Controlled, holds the value converted to the parameter type, or the
        /// raw value when conversion fails. After deserialization it may be a JsonElement, which
        /// CopyToParam handles.
        /// </summary>
        public object Assigned { get; set; }

        public string[] ProgNames { get; set; }

        public string[] EnumNames { get; set; }

        public int OrderNumber { get; set; }

        public int ParamCategory { get; set; }

        public int DeviceCategory { get; set; }

        /// <summary>
        /// Name of the parameter's type, or empty when it has none.
        /// </summary>
        public string Type { get; set; }

        public string Group { get; set; }

        /// <summary>
        /// Filled from a ProgInfo or a RangeInfo; stays null otherwise.
        /// </summary>
        public RangeProxy Range { get; set; }

        public RangeProxy Range1 { get; set; }

        public RangeProxy Range2 { get; set; }

        public string Comment { get; set; }

        public string DeviceComment { get; set; }

        public object AllowableValue { get; set; }

        public DeviceProxy Device { get; set; }

        public string PluginId { get; set; }

        public string Format { get; set; }

        public bool IsConnected { get; set; }

        public int DeviceSubNumber { get; set; }
    }
}
