using System;

namespace Rennodex.Panel.Common
{
    // Поддержка масс-спектрометра
    public interface IMsdSupport : IInstrument, IDisposable, IDiagnosticLogSupport
    {
        /// <summary>
        /// Instrument with an attached mass spectrometer.
        /// </summary>
        IMsdProcessor MsdProcessor { get; }
        bool IsMsdPresent { get; } // Говорит о том, что соединение с масс-спектрометром есть 
        bool IsGCConnected { get; }
        /// <summary>
        /// Checks a method and returns a string.
        /// </summary>
        string CheckMethod(string method);
        event Action<IMsdSupport> MsdConnected;
        event Action<IMsdSupport> MsdDisconnected;
    }
}
