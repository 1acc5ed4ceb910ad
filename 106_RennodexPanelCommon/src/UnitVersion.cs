using System;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// Firmware version of one unit of an instrument (IInstrument.GetVersions).
    /// </summary>
    [Serializable]
    public class UnitVersion
    {
    }
}
