namespace Rennodex.Panel3.Communication
{
    /// <summary>
    /// One argument the panel was started with; secret values are masked.
    /// </summary>
    public class LaunchParamInfo
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// One emulator configuration; Custom marks one a user saved.
    /// </summary>
    public class EmulatorPresetInfo
    {
        public string Name { get; set; }
        public bool Custom { get; set; }
    }
}
