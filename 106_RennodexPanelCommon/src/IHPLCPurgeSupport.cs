using System;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// A liquid chromatograph pump that can purge its lines.
    /// </summary>
    public interface IHPLCPurgeSupport
    {
        bool IsPurging { get; }
        void Purge();
        void StopPurge();
        event Action<IHPLCPurgeSupport> IsPurgingChanged;
    }
}
