/*
 * Plain holder for a plugin's identifier, display name, icon and default connection parameters.
 */
namespace Rennodex.Panel3.Communication
{
    /// <summary>
    /// Модель плагина
    /// </summary>
    public class InstrumentPlugin
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public Panel.Common.ConnectionParameters DefaultConnection { get; set; }
    }
}
