/*
 * Holds the path, name and value strings of one chromatogram property.
 */
namespace Rennodex.ModBusServer.Model.Proxy
{
    public class ChromatogramPropertyProxy
    {
        #region Свойства

        public string Path { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        #endregion
    }
}
