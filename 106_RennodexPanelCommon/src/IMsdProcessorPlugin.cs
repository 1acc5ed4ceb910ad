/*
 * Plugin that creates an IMsdProcessor for an instrument.
 */
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.Common
{
    public interface IMsdProcessorPlugin : IPluginMetadata
    {
        IMsdProcessor GetProcessor(IInstrument instrument);
    }
}
