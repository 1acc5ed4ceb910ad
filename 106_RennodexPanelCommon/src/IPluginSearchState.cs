/*
 * Declares one read-only flag telling whether a search is still pending.
 */
using System;
using static Rennodex.Panel.Periphery.Common.IPhysicalDevice;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Periphery.Common;

namespace Rennodex.Panel.Common
{
    public interface IPluginSearchState
    {
        Boolean IsSearchPending { get; }
    }
}
