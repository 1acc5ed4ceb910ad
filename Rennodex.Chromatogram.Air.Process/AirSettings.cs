using Rennodex.Chromatogram.Model;

namespace Rennodex.Chromatogram.Air.Process
{
    /// <summary>Settings of the air process, kept in the process's extras.</summary>
    public class AirSettings
    {
        public AirSettings(Extras extras)
        {
            Extras = extras;
        }

        public Extras Extras { get; private set; }
    }
}
