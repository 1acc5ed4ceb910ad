/*
 * Fills a buffer of analysisTime × 60 × frequency samples with a sawtooth: each sample is its
 * index modulo frequency × 10, so frequency 5 repeats 0 to 49.
 */
namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    public class SawSignalSimulator : ISignalSimulator
    {
        public SawSignalSimulator(double frequency, double analysisTime)
        {
            _buffer = new double[(int)(analysisTime * 60 * frequency)];

            for (int index = 0; index < _buffer.Length; index++)
            {
                _buffer[index] = index % (frequency * 10);
            }
        }

        private readonly double[] _buffer;

        public double[] Buffer => _buffer;
    }
}
