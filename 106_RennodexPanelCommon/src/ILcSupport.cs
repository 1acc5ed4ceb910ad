/*
 * LC controls: purge and detector purge, each with start, stop, state and availability flags, plus
 * standby, stop, diagnostics and sequence control.
 */
namespace Rennodex.Panel.Common
{
    // Поддерижваем ли мы ВЭЖХ
    public interface ILcSupport
    {
        bool IsLc { get; }

        bool IsDetectorPurged { get; }
        void PurgeDetector();
        void StopPurgeDetector();

        bool IsPurged { get; }
        bool IsPurgeAvailable { get; }
        bool IsPurgeDetectorAvailable { get; }
        void Purge();
        void StopPurge();

        void StandBy();
        void Stop();
        void StartDiagnostics();
        void StartSequence();
        void StopSequence();
    }
}
