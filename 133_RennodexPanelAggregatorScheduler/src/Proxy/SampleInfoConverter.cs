/*
 * Converts analysis sample info to and from SampleInfoProxy. ToProxy sets the chromatogram, pack
 * and data-pack method ids, then copies the remaining values with ObjectCopy. ToSampleInfo copies
 * back into an existing sample info. It then handles what the plain copy does not: JSON user-field
 * values, the null data-pack method id and values that depend on the instrument method.
 */
using Analytic4.Model;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Rennodex.Panel.Aggregator.Scheduler.Proxy
{
    public class SampleInfoProxy
    {
        public string Project { get; set; }
        public string Method { get; set; }
        public string Channels { get; set; }
        public string Id { get; set; }
        public int ChromatogramId { get; set; }
        public int PackId { get; set; }
        public bool IsLastDateMethod { get; set; }
        public string InstrumentMethod { get; set; }
        public string CalibrationLevel { get; set; }
        [Browsable(false)]
        public A4Passport Passport { get; set; }
        /// <summary>
        /// ToProxy stores -1 here in place of null, and ToSampleInfo turns any negative value back
        /// into null. For example, null becomes -1 and then null again, while 5 stays 5 both ways.
        /// </summary>
        public int? DataPackMethodId { get; set; } = null;
    }
    public static class SampleInfoConverter
    {
        public static SampleInfoProxy ToProxy(this AnalysisSampleInfo info)
        {
            var result = new SampleInfoProxy();
            result.ChromatogramId = info.ChromatogramId;
            result.PackId = info.PackId;
            result.DataPackMethodId = info.DataPackMethodId ?? -1;
            ObjectCopy.CopyTo(info, result);
            return result;
        }

        public static AnalysisSampleInfo ToSampleInfo(this SampleInfoProxy source, AnalysisSampleInfo target)
        {
            // Computed before the copy so that it compares against the target's instrument method
            // as it was before this call.
            bool instrumentChanged = source.InstrumentMethod != target.InstrumentMethod;
            ObjectCopy.CopyTo<AnalysisSampleInfo>(source, target);
            var userFields = target.Passport?.user_fields;
            if (userFields != null)
            {
                // User field values that arrive as JsonElement become typed values or a
                // UserFieldValues list; other values pass through unchanged.
                userFields.values = UserFieldValues.FromJson(userFields.values);
            }
            target.DataPackMethodId = (source.DataPackMethodId < 0) ? null : source.DataPackMethodId;
            if (instrumentChanged)
            {
                // Values that depend on the instrument method are reapplied only when that method
                // actually changed.
                target.ApplyInstrumentMethodValues();
            }
            return target;
        }
    }
}
