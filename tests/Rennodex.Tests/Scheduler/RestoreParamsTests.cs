using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Modes;
using Xunit;

namespace Rennodex.Tests.Scheduler;

/// <summary>
/// The retention-time lock reads a method's inlet pressure from the parameters that ModeHelper.RestoreParams
/// makes of the method's mode XML.
/// </summary>
public class RestoreParamsTests
{
    [Fact]
    public void AModeIsReadIntoParamsOfItsOwn_TypedByTheLoadedDescriptions()
    {
        var isoPress = new ParamInfo("P", "GCAIsoPress", new DeviceInfo("P", DeviceCategory.Undefined, string.Empty))
        {
            Type = typeof(double), Category = ParamCategory.Mode
        };
        var xml = ModeHelper.GetModeXml(ModeType.Mode,
            _ => new[] { new Param("P", 2, "GCAIsoPress", isoPress) { Assigned = 152.5 }, new Param("P", 2, "Split", (ParamInfo)null) { Assigned = 3 } },
            "PM3", "1");

        var restored = ModeHelper.RestoreParams(xml, infos => infos.Add(isoPress), new ParamInfoEngine(null), null);

        Assert.Equal(2, restored.Count);
        Assert.Equal(152.5, Assert.IsType<double>(restored["P", 2, "GCAIsoPress"].Assigned));
        Assert.Same(isoPress, restored["P", 2, "GCAIsoPress"].Info);
        // Without a description the value stays text.
        Assert.Equal("3", restored["P", 2, "Split"].Assigned);
    }
}
