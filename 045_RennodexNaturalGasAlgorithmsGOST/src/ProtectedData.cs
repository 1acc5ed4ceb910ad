/*
 * Holds a three-element array that Convergence.Item reads. The array stays null until Initialize
 * creates it and passes it to the caller's decoder, which may overwrite its elements in place.
 */
using System;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
    public static class ProtectedData
    {
        public delegate void Decoder(Double[] data);

        internal static Double[] ConvergenceFactors { get; private set; }
        public static void Initialize(Decoder decoder)
        {
            ConvergenceFactors = new Double[]
           { 2.335989192433769E+86, 7.116399611911921E+127, 2.553799551472609E-242 };
            decoder(ConvergenceFactors);
        }
    }
}
