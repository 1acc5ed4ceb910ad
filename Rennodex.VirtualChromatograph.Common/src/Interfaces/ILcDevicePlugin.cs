using System.Collections.Generic;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.VirtualChromatograph.Common.Interfaces
{
    /// <summary>
    /// A kind of module the configurator can add to the chromatograph (MEF export).
    /// </summary>
    public interface ILcDevicePlugin : IPluginInfo, IPluginMetadata
    {
        LcDeviceClass DeviceClass { get; }

        IEnumerable<ILcConnection> AvailableConnections { get; }

        ILcRemoteDevice GetDevice();
    }

    /// <summary>
    /// What a module is; the configurator picks its icon by it.
    /// </summary>
    public enum LcDeviceClass
    {
        Pump,
        Autosampler,
        AutoSampler = Autosampler,
        Column,
        Oven = Column,
        Detector,
        DETECTOR = Detector,
        LiquidChromatographDetectorUv = Detector,
        UVD = Detector,
        OKPD = Detector,
        ConductometricDetector = Detector,
        HplcPhotoDiodeArrayDetector = Detector,
        AnalyticPump = Pump,
        Accessory,
        Hmi
    }
}
