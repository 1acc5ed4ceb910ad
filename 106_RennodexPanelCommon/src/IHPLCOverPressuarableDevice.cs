using System;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// A liquid chromatograph module that reports overpressure.
    /// </summary>
    public interface IHPLCOverPressuarableDevice
    {
        event Action<IHPLCOverPressuarableDevice> OnOverPressure;
    }
}
