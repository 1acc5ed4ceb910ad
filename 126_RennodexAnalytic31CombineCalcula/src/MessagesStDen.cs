/*
 * Carries two string lists, standards and densities, and both stay null until assigned.
 */
using System.Collections.Generic;

namespace Rennodex.Analytic31.Combine.Calculations
{
    public class MessagesStDen
    {
        public List<string> Standards { get; set; }
        public List<string> Densities { get; set; }
    }
}
