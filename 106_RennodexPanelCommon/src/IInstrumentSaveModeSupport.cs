/*
 * Saves, loads and deletes modes on the instrument by file name, and lists the stored names.
 */
using System.Collections.Generic;

namespace Rennodex.Panel.Common
{
    public interface IInstrumentSaveModeSupport
    {
        void SaveModeToInstrument(string fileName);
        void LoadModeFromInstrument(string fileName);
        void DeleteModeFromInstrument(string fileName);
        IEnumerable<string> StoredFiles { get; }
    }
}
