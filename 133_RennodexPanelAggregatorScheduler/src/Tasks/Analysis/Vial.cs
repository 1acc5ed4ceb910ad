/*
 * Parses a vial list such as "1-3;7" into Vial objects. Each Vial holds a number and a completion
 * flag, and both properties go through SetProperty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Rennodex.Panel.Common.Helpers;
using System.Text.RegularExpressions;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis
{
    public class Vial : NotifyPropertyChanged
    {
        private int _number;
        public int Number { get => _number; set => SetProperty(ref _number, value); }

        private bool _completed = false;
        public bool Completed { get => _completed; set => SetProperty(ref _completed, value); }

        public static IList<Vial> Compile(string source)
        {
            var collection = new List<Vial>();
            if (string.IsNullOrEmpty(source)) return collection;
            // Each match is a number, optionally followed by dashes and a second number, then
            // optional semicolons. Characters that fit none of this are skipped.
            Regex regex = new Regex(@"(([0-9]+)[-]*([0-9]*))[;]*");
            var matches = regex.Matches(source);
            // A non-empty string with no digits returns null, unlike null or empty input, which
            // returns an empty list.
            if (matches.Count == 0) return null;
            foreach (Match match in matches)
            {
                if (match == null || !match.Success) return collection;
                // Groups 2 and 3 hold the two numbers, and empty groups are dropped, so "4-" gives
                // the single value 4. Numbers outside the int range make Convert.ToInt32 throw.
                int[] values = match.Groups.OfType<Group>().ToArray().Skip(2).Where(gr => !string.IsNullOrEmpty(gr.Value)).Select(g => Convert.ToInt32(g.Value)).ToArray();
                if (values.Length == 1) collection.Add(new Vial() { Number = values[0] });
                if (values.Length == 2)
                {
                    // Ranges expand in either direction: "1-3" gives 1, 2, 3 and "5-2" gives 5, 4,
                    // 3, 2. Duplicates across entries are kept.
                    if (values[0] <= values[1]) for (int i = values[0]; i <= values[1]; i++) collection.Add(new Vial() { Number = i });
                    if (values[0] > values[1]) for (int i = values[0]; i >= values[1]; i--) collection.Add(new Vial() { Number = i });
                }
            }
            // Returned as an array, so callers cannot add items to or remove items from the list.
            return collection.ToArray();
        }
    }
}
