using PlugIn.Connections;

namespace PlugIn
{
    /// <summary>
    /// Limit row (SetupTableDb) as read with its voltage class: the class key and name (for rows of
    /// Guarantee above 4, the voltage subclass name), the row key and the subclass key.
    /// </summary>
    public class SetupTable : SetupTableDb
    {
        public int KeyVolt { get; set; }
        public int SetupKey { get; set; }
        public string Name { get; set; }
        public int VoltageSubclass { get; set; }
    }
}
