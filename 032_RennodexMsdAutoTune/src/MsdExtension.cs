/*
 * Switches the instrument's calibration-gas valves and then waits for the gas to settle, while
 * still checking for cancellation during the wait. The QueueState overload picks high or low gas
 * from the tune's ionization settings. It also picks a longer wait for ionization type 'C'.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Rennodex.Msd.Communication;
using Rennodex.Msd.Communication.Frames;
using Rennodex.Msd.Communication.Helpers;
using Rennodex.Msd.Communication.Scanning;

namespace Rennodex.Msd.AutoTune
{
    public static class MsdExtension
    {
        /// <summary>
        /// Sleeps in slices of at most 500 ms and calls checkCancellation before each one. For 1200
        /// ms it sleeps 500 three times, about 1500 ms in total, so the wait can run over by up to
        /// one slice. A timeout of zero or less does not wait at all.
        /// </summary>
        public static void Wait(this Action checkCancellation, int millisecondsTimeout)
        {
            int timeout = Math.Min(millisecondsTimeout, 500);
            var stopwatch = Stopwatch.StartNew();
            while (stopwatch.ElapsedMilliseconds < millisecondsTimeout)
            {
                checkCancellation();
                Thread.Sleep(timeout);
            }
        }

        public static bool SetCalibrationGas(this Communication.Msd msd, CalibrationGas gas, Action? checkCancellation, int millisecondsToWait = 5000)
        {
            var diagnosticReadable = msd.Diagnostic;
            if (diagnosticReadable == null) return false;

            // Any gas other than High or Low selects no calibration valve, which leaves both
            // closed.
            var valve = VacuumValves.None;
            switch (gas)
            {
                case CalibrationGas.High:
                    valve = VacuumValves.Cal1;
                    break;
                case CalibrationGas.Low:
                    valve = VacuumValves.Cal2;
                    break;
            }

            var before = diagnosticReadable.Vacuum.Valves;
            // Clears both calibration bits, keeps every other valve as it was, and sets only the
            // chosen one.
            var result = msd.Connection.OpenValves((before & ~(VacuumValves.Cal1 | VacuumValves.Cal2)) | valve);
            if (checkCancellation != null)
            {
                // Waits only when the calibration bits really change. Without a cancellation
                // callback the method returns at once.
                if (valve != (before & (VacuumValves.Cal1 | VacuumValves.Cal2))) Wait(checkCancellation, millisecondsToWait);
            }
            return result;
        }

        public static bool SetCalibrationGas(this QueueState state, Action? checkCancellation, bool? isHighFlow = null)
        {
            // An explicit isHighFlow wins. Otherwise high gas is chosen only for ionization type
            // 'C' with a polarity of zero or more. Type 'C' waits 30000 ms and all other types
            // wait 5000 ms.
            return state.Msd.SetCalibrationGas(
                isHighFlow ?? (state.Tune.IonizationType == 'C' &&
                               state.Tune.IonizationPolarity >= 0)
                    ? CalibrationGas.High
                    : CalibrationGas.Low,
                checkCancellation,
                state.Tune.IonizationType == 'C' ? 30000 : 5000);
        }
    }
}
