using System;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// Emergency state an instrument reports on request (IEmergencyInfoSupport).
    /// </summary>
    [Serializable]
    public class EmergencyInfo
    {
    }
}
