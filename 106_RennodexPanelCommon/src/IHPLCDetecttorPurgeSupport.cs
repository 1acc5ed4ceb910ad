using System;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// A liquid chromatograph detector that can purge its cell.
    /// </summary>
    public interface IHPLCDetecttorPurgeSupport
    {
        bool IsPurging();
        void Purge();
        void StopPurge();
        event Action<IHPLCDetecttorPurgeSupport> IsPurgingChanged;
    }
}
