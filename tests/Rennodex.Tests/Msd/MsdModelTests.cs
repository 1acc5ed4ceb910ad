using Rennodex.A4MSD.Model.Classes;
using Xunit;

namespace Rennodex.Tests.Msd;

public class MsdModelTests
{
    [Fact]
    public void SettingsFilledIsRaisedWithTheFileListsInPlace()
    {
        var config = new MSConfig();
        SettingsFile[]? seen = null;
        config.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(MSConfig.SettingsFilled))
                seen = config.EIPlusFiles;
        };

        config.FillSettings(new[] { "tune.ini" }, null, null, null);

        Assert.Same(config.EIPlusFiles, seen);
    }

}
