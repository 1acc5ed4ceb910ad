using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Analysing;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;

#if NETCORE
#endif
using System.Xml.Serialization;

namespace Rennodex.Panel.Diagnostics
{
    public enum ChromatographParamValueType
    {
        Measured = default(int),
        Assigned = 1,
        Controlled = 2,
        Wrong = 3
    }
    public enum ChromatographParamRange
    {
        Outside = default(int),
        Inside = 1
    }
}
