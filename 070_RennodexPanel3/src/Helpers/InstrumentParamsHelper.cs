/*
 * Looks up instruments of the active aggregator's engine, keyed by InstrumentInfo, and their
 * parameters by instrument id and device. Each method returns an empty array or null when no
 * aggregator, engine or matching instrument exists.
 */
using System;
using System.Linq;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Common;

namespace Rennodex.Panel3.Helpers
{
    public static class InstrumentParamsHelper
    {
        public static InstrumentInfo[] GetInstruments()
        {
            var instruments = AggregatorManager.Instance
                .ActiveAggregator?.Engine?.Instruments;

            if (instruments != null)
                return instruments.Keys.ToArray();

            return Array.Empty<InstrumentInfo>();
        }

        public static string[] GetInstrumentDevices(string instrumentId)
        {
            var instrument = GetInstrument(instrumentId);

            if (instrument == null)
                return Array.Empty<string>();

            // Each device id appears once; device numbers are not part of the grouping key.
            return instrument.Params
                .GroupBy(p => p.Id.DeviceId)
                .Select(g => g.Key)
                .Distinct()
                .ToArray();
        }

        public static string[] GetInstrumentDeviceParams(string instrumentId, string deviceId, int deviceNumber)
        {
            var instrument = GetInstrument(instrumentId);

            if (instrument == null)
                return Array.Empty<string>();

            // Both device id and device number must match, so the same device id with another
            // number contributes nothing.
            return instrument.Params
                .Where(p => p.Id.DeviceId == deviceId && p.Id.DeviceNumber == deviceNumber)
                .Select(p => p.Id.ParamId)
                .ToArray();
        }

        public static IInstrument GetInstrument(string instrumentId)
        {
            var instruments = AggregatorManager.Instance
                .ActiveAggregator?.Engine?.Instruments;

            if (instruments == null)
                return null;

            // With no match, FirstOrDefault yields a default key-value pair whose Value is null.
            return instruments.FirstOrDefault(
                i => i.Key.Id == instrumentId).Value;
        }
    }
}
