using System;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// A liquid chromatograph module with a leak sensor.
    /// </summary>
    public interface IHPLCLeakControlDevice
    {
        event Action<IHPLCLeakControlDevice> OnLeakDetected;
    }
}
