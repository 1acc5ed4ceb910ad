/*
 * Defines the plugin contract that supplies extra parameters for a given instrument, on top of
 * plugin metadata.
 */
using System.Collections.Generic;
using Rennodex.Panel.Common;
using Rennodex.Panel.Plugin.Common;


namespace Rennodex.Panel.ParamExtensions.Common;

public interface IParamExtensionPlugin : IPluginMetadata
{
    IEnumerable<Param> GetParams(IInstrument instrument);
}
