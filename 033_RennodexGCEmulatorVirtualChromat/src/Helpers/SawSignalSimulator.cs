/*
 * Fills a buffer with a repeating ramp of analysisTime*60*frequency samples, each equal to i
 * modulo frequency*10. For example, frequency 10 and analysisTime 2 give 1200 samples that climb
 * from 0 to 99 and then restart.
 */
using System;

namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    public class SawSignalSimulator : ISignalSimulator
    {
        public SawSignalSimulator(double frequency, double analysisTime)
        {
            Buffer = new double[(int) (analysisTime * 60 * frequency)];
            for (var i = 0; i < Buffer.Length; i++)
            {
                Buffer[i] = i % (frequency * 10);
            }
        }

        public double[] Buffer { get; private set; }
    }
}
