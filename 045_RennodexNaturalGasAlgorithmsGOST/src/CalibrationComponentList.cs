/*
 * A list of calibration components with lookup by name and an optional fallback to Reference
 * matching.
 */
using System;
using System.Collections.Generic;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
    public sealed class CalibrationComponentList : List<CalibrationComponent>
    {
        public CalibrationComponent Find(AnalyseComponent comp, bool useref)
        {
            return Find(comp.Name, comp.Reference, useref);
        }

        /// <summary>
        /// A match by Reference.NamesEquals wins. Reference equality is tried only when that fails
        /// and useref is true, so refd may be null when useref is false. The result is null if
        /// nothing matches.
        /// </summary>
        public CalibrationComponent Find(string name, Reference refd, bool useref)
        {
            var result = Find(c => Reference.NamesEquals(c.Name, name));
            return result == null && useref
                ? Find(c => refd.Equals(c.Reference))
                : result;
        }
    }
}
