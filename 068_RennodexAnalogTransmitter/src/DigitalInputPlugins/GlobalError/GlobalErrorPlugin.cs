/*
 * Defines the global-error digital input plugin and a static helper that its processors use to
 * write one bit on a channel's global-error bus. The plugin hands out a new GlobalErrorProcessor
 * on every GetProcessor call.
 */
using Rennodex.AnalogTransmitter.Helpers;
using Rennodex.GlobalError.Storage;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using System;

namespace Rennodex.AnalogTransmitter.DigitalInputPlugins.GlobalError
{
    public class GlobalErrorPlugin : IDigitalInputPlugin
    {
        public string Id => "GlobalErrorPlugin";

        public string Name => "Сигнал общей аварии";

        public IDigitalInputProcessor GetProcessor()
        {
            return new GlobalErrorProcessor();
        }
    }

    internal static class GlobalErrorProcessorManager
    {
        public static event Action NeedUpdateValue;

        public static void SetBit(Bits bit, bool value, int channel)
        {
            var bus = GlobalErrorsBuses.Instance.Get(channel);
            // A null bus for the channel skips the write. Otherwise the bit is written under the
            // CommonGlobalError owner.
            bus?.SetBits(GlobalErrorOwner.CommonGlobalError, (uint)bit, value);
        }
    }
}
