using System.Collections.Generic;
using Rennodex.Chromatogram.Model;
using Rennodex.Reference;

namespace Rennodex.Analytic31.Combine.Base
{
    public enum NoteType
    {
        Info,
        Warning,
        Error
    }

    /// <summary>A message a calculation leaves for the report, with the items it concerns.</summary>
    public class Note
    {
        public NoteType Type { get; set; }
        public string Key { get; set; }
        public string Text { get; set; }
        public List<string> Items { get; set; } = new List<string>();
    }

    /// <summary>
    /// What the data system hands a combined calculation: the chromatogram package, the
    /// reference data, and the notes the calculation adds.
    /// </summary>
    public class CombineData
    {
        public ChromatogramPackage Package { get; set; }
        public ReferencePackage Reference { get; set; } = new ReferencePackage();
        public List<Note> Notes { get; } = new List<Note>();
    }
}
