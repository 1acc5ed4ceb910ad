namespace Rennodex.VirtualChromatograph.Rennodex.LiquidAutoSampler.LASDataManager2
{
    /// <summary>
    /// Pairs a byte array with a name; both properties stay settable after construction.
    /// </summary>
    public class CommandStructure
    {
        public byte[] Command { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Stores the arguments as given, without null checks, and keeps the caller's array
        /// reference rather than a copy.
        /// </summary>
        public CommandStructure(byte[] command, string name)
        {
            this.Command = command;
            this.Name = name;
        }
    }
}
