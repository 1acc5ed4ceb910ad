/*
 * Pairs a parameter category with a device category for use as a key. ContextComparer treats two
 * instances as equal only when both categories match, ignoring object identity.
 */
using System.Collections.Generic;
using Rennodex.Panel.Common;

namespace Rennodex.Panel3.Communication
{
    class ContextComparer : IEqualityComparer<ContextCategory>
    {
        public bool Equals(ContextCategory x, ContextCategory y)
        {
            return x.ParamCategory == y.ParamCategory && x.DeviceCategory == y.DeviceCategory;
        }

        public int GetHashCode(ContextCategory context)
        {
            // Equal pairs always produce the same value, which is what Equals requires of a hash.
            return ((int) context.DeviceCategory << 16) & ((int) context.ParamCategory);

        }
    }

    class ContextCategory
    {
        public ParamCategory ParamCategory { get; set; }
        public DeviceCategory DeviceCategory { get; set; }
    }
}
