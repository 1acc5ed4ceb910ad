/*
 * Holds a named signal peak's retention, height and left and right widths as plain settable
 * values.
 */
namespace Rennodex.GCEmulator.VirtualChromatograph
{
    [System.Serializable]
    public class SignalPeak
    {
        public string Name { get; set; }
        public double Retention { get; set; }

        public double Height { get; set; }
        public double WidthLeft { get; set; }
        public double WidthRight { get; set; }
    }
}
