/*
 * Checks that the extension plugin manager holds exactly one plugin with the Raspberry Pi id.
 * Asking it twice for the params of one TestInstrument yields the same three params, in the order
 * Malina, MalinaIp, MalinaGateway.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.ParamExtensions.Common;
using Xunit;

namespace Rennodex.Tests.PanelCommon
{
    public class ParamExtensionsTests
    {
        [Fact]
        public void ManagerLoadsRaspberryPluginWhichAddsItsParamsOnce()
        {
            var plugin = Assert.Single(ParamExtensionPluginManager.Instance.Plugins,
                p => p.Id == "Rennodex.Panel.ParamExtensions.RaspberryPiPlugin");
            var instrument = new TestInstrument();

            var first = plugin.GetParams(instrument).ToArray();
            var second = plugin.GetParams(instrument).ToArray();

            Assert.Equal(new[] { "C1.Malina", "C1.MalinaIp", "C1.MalinaGateway" }, first.Select(p => p.Id.ToString()));
            Assert.Equal(first, second);
            // Three entries after two calls shows that the second call added nothing to the
            // instrument.
            Assert.Equal(3, instrument.Params.Count);
            Assert.Equal(1, instrument.Params["C", 1, "Malina"].Assigned);
            // The address is read from the system each time: eth0's IPv4 address, or "none".
            Assert.IsType<string>(instrument.Params["C", 1, "MalinaIp"].Assigned);
        }
    }
}
