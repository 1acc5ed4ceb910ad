using System;

namespace Rennodex.Analytic31.CommonClasses
{
    /// <summary>A misuse of the program's common services (a second registration...).</summary>
    public class Analytic31Exception : Exception
    {
        public Analytic31Exception(string message) : base(message)
        {
        }
    }
}
