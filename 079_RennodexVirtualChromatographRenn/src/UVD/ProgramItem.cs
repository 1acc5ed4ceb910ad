/*
 * One wavelength program step: start time, wavelength, and whether to zero.
 */
namespace Rennodex.VirtualChromatograph.Rennodex.UVD
{
    class ProgramItem
    {
        public double Time { get; set; }
        public ushort WaveLength { get; set; }
        public bool Zero { get; set; } 
    }
}
