/*
 * Holds a report property's path, name, single value and list of values.
 */
namespace Rennodex.ModBusServer.Model.Proxy
{
    public class ReportPropertyProxy
    {
        #region Свойства

        public string[] Values { get; set; }

        public string Path { get; set; }

        public string Value { get; set; }

        public string Name { get; set; }

        #endregion
    }
}
