using Rennodex.Chromatogram.Model;

namespace Rennodex.Chromatogram.FormulaCalculator.Process
{
    /// <summary>Settings of the formula calculator process: the process id, the host's data and the process's extras.</summary>
    public class Settings
    {
        public Settings(string id, PluginData data, Extras extras)
        {
            Id = id;
            Data = data;
            Extras = extras;
        }

        public string Id { get; private set; }
        public PluginData Data { get; private set; }
        public Extras Extras { get; private set; }
    }
}
