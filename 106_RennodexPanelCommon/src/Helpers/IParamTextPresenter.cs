/*
 * Plugin that produces a text for a given Param.
 */
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.Common.Helpers
{
    public interface IParamTextPresenter : IPluginMetadata
    {
        string GetText(Param param);
    }
}
