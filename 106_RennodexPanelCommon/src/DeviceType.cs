using System;
using System.ComponentModel;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// Each type is one bit.
    /// </summary>
    [Flags]
    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum DeviceType
    {
        Gc = 1 << 0,
        Lc = 1 << 1,
        Msd = 1 << 2,
        Vc = 1 << 3,
        Cld = 1 << 4,
        ASLoader = 1 << 5,
        /// <summary>
        /// All leaves out Cld and ASLoader.
        /// </summary>
        All = Gc | Lc | Msd | Vc
    }
}
