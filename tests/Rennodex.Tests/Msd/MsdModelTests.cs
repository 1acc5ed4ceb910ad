using Rennodex.A4MSD.Model.Classes;
using Rennodex.A4MSD.Model.Classes.Modes;
using Rennodex.A4MSD.Model.Utils;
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

    /// <summary>
    /// A SIM window whose scan, by the host's converter, takes longer than the mode's SIM length
    /// is reported by the compound it belongs to.
    /// </summary>
    [Fact]
    public void ChinaModeScanLongerThanSimLengthIsReportedByCompound()
    {
        var settings = MSDSettingsHelper.DefaultSettings();
        settings.ModeType = 3;
        settings.TSimChinaMode.Scans = new[] { new TSimChinaScan { Name = "Benzene", RetentionTime = 2, WindowWidth = 1, Masses = new[] { 78.0 } } };
        var config = new MSConfig { SessionTime = 5, ScanConverter = _ => 1 };

        var report = MSDSettingsHelper.CheckDeviceMethod(new DeviceMethod { Segments = new DeviceSegment[0] }, settings, config);

        Assert.Contains("Benzene", report);
    }
}
