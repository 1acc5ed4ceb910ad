/*
 * Defines the exception the algorithms throw when a rule is broken. Assert throws it only when its
 * condition is false.
 */
using System;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
    public sealed class AlgorithmException : Exception
    {
        public AlgorithmException(string msg) : base(msg) { }
        public AlgorithmException(string msg, params Object[] args) : base(String.Format(msg, args)) { }

        //==========================================================

        public static void Assert(Boolean cond, String msg, params Object[] args)
        {
            if (!cond)
            {
                // The message always goes through String.Format here, even with no args, so any
                // literal braces in msg must be doubled.
                throw new AlgorithmException(msg, args);
            }
        }
    }
}
