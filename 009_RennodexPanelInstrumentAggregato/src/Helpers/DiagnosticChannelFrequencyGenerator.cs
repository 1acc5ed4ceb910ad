/*
 * Raises one shared Tick event from a timer that is set to Frequency and started on first use of
 * the class, such as the first Tick subscription.
 */
using Rennodex.Panel.Common.Primitives.Helpers;
using System;

namespace Rennodex.Panel.Instrument.Aggregator.Helpers
{
  internal static class DiagnosticChannelFrequencyGenerator
  {
    /// <summary>
    /// Reading the const Frequency does not run this constructor, because constants are substituted
    /// where they are used.
    /// </summary>
    static DiagnosticChannelFrequencyGenerator()
    {
      var accurateTimer = new AccurateTimer(Work, nameof(DiagnosticChannelFrequencyGenerator));
      accurateTimer.SetFrequency(Frequency);
      accurateTimer.Start();
    }

    public const int Frequency = 2;

    private static void Work()
    {
      Tick?.Invoke();
    }

    public static event Action Tick;
  }
}
