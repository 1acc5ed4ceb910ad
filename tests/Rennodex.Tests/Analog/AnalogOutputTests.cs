using Rennodex.AnalogTransmitter;
using Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.PanelParam;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Xunit;

namespace Rennodex.Tests.Analog;

/// <summary>
/// An analog output channel takes its value from the panel-param data provider and turns it into
/// the 12-bit output code over its scale.
/// </summary>
public class AnalogOutputTests
{
    [Fact]
    public void AnOutputChannelPutsOutTheParamValueItsProviderReads()
    {
        var info = new ParamInfo("GC", "Temp", new DeviceInfo("GC", default, "Column oven")) { Name = "Temperature", Type = typeof(double) };
        var param = new Param("GC", 1, "Temp", info) { Assigned = 50.0 };
        ParamFinder.Init(id => id.DeviceId == "GC" && id.DeviceNumber == 1 && id.ParameterId == "Temp" ? param : null);

        var channel = new OutputChannel { ScaleMin = 0, ScaleMax = 100, IsChannelActive = true };
        channel.DataProviderSettings = Serializer.JsonSerializeToString(new PanelParamProviderSettings
        {
            InstrumentId = "GC", DeviceId = "GC", DeviceNumber = 1, ParameterId = "Temp", ParamType = PanelParamType.Assigned
        });
        channel.DataProviderId = "PanelParamProvider";
        Assert.IsType<PanelParamProvider>(channel.Provider);

        // 50 on a 0..100 scale: 4095 / 100 * 50 = 2047.5, cut to 2047.
        Assert.True(SpinWait.SpinUntil(() => channel.Value == 2047, TimeSpan.FromSeconds(10)), $"value {channel.Value}");
        Assert.Equal(50.0, channel.SignalValue);

        // A change of the param reaches the output; above the scale it stays at full scale.
        param.Assigned = 150.0;
        Assert.True(SpinWait.SpinUntil(() => channel.Value == OutputChannel.MaxValue, TimeSpan.FromSeconds(10)), $"value {channel.Value}");
        channel.ReleaseProvider();
    }
}
