using System;
using System.Collections.Generic;

namespace Rennodex.Chromatogram.Model
{
    /// <summary>
    /// A named value attached to a peak or a chromatogram by processing and calculation modules.
    /// </summary>
    [Serializable]
    public class Extra
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public string Group { get; set; }
        public object Value { get; set; }

        public override string ToString()
        {
            return string.Format("{0}={1}", Key, Value);
        }
    }

    /// <summary>
    /// The extra values of a peak or a chromatogram; keys are unique (see ExtrasHelper.AddOrSet).
    /// </summary>
    [Serializable]
    public class Extras : List<Extra>
    {
        /// <summary>The extra under key; null when there is none.</summary>
        [System.Runtime.CompilerServices.IndexerName("ExtraByKey")]
        public Extra this[string key]
        {
            get { return Find(e => e.Key == key); }
        }

        /// <summary>The extra kept under extra's key, or extra itself after adding it.</summary>
        public Extra Item(Extra extra)
        {
            var old = this[extra.Key];
            if (old != null) return old;
            Add(extra);
            return extra;
        }
    }
}
