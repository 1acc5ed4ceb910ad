using System;
using System.Collections.Generic;
using System.Reflection;
using Rennodex.Panel.Common;

namespace Rennodex.Panel.MelsaNia.Helpers
{
    /// <summary>
    /// The parameters of a device model: each property marked with a parameter attribute, its
    /// parts' included, is listed in the instrument under the device's id and number.
    /// </summary>
    public class FlatParams
    {
        public FlatParams(INamedDevice source, IInstrument instrument, Predicate<PropertyInfo> filter = null)
        {
            Params = source.GetProperties(instrument, filter);
        }

        /// <summary>
        /// The parameters by property name.
        /// </summary>
        public Dictionary<string, ParamPropertyWrapper> Params { get; }
    }
}
