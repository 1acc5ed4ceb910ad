using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Analytic31.Combine.Base
{
    public static class CombineBase
    {
        /// <summary>
        /// True when the two names denote one substance in the calculation's reference data.
        /// </summary>
        public static bool IsRefSynonim(CombineData data, string calcId, string name1, string name2)
        {
            var reference = data == null ? null : data.Reference;
            if (reference == null) return name1 != null && string.Equals(name1, name2, System.StringComparison.CurrentCultureIgnoreCase);
            return reference.IsRefSynonim(name1, name2);
        }

        /// <summary>
        /// The parameter key of the calculation shown under calcName, converted to T; defaultValue when
        /// the calculation or the parameter is absent.
        /// </summary>
        public static T GetValue<T>(IEnumerable<CalculationSettings> calculations, string calcName, string key, T defaultValue)
        {
            var calculation = calculations == null ? null : calculations.FirstOrDefault(c => c.Name == calcName);
            return calculation == null ? defaultValue : calculation.Parameters.GetValueOrDefault(key, defaultValue);
        }

        /// <summary>Adds a note, or adds the items to the note already kept under key.</summary>
        public static void AddNote(CombineData data, NoteType type, string key, string text, IEnumerable<string> items)
        {
            var note = data.Notes.FirstOrDefault(n => n.Key == key);
            if (note == null)
            {
                note = new Note { Type = type, Key = key, Text = text };
                data.Notes.Add(note);
            }
            note.Items.AddRange(items.Where(i => !note.Items.Contains(i)));
        }
    }
}
