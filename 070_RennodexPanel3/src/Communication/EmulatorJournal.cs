/*
 * Keeps an in-memory, lock-guarded log of emulator events: engine failures arrive through the
 * static constructor's EngineGuard.Failed handler, chromatograph commands through Attach and
 * OnCommand, and other callers use Add directly. Add merges a repeat of the newest entry into it
 * by raising its count and time; otherwise it appends an entry with the next id and drops the
 * oldest beyond 500. Every touched id goes into a change set, so a poller can call GetAll once and
 * then TakeChanges for only what was touched since its previous take. Readers only receive copies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rennodex.Panel3.Model;
using Rennodex.GCEmulator.VirtualChromatograph;
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;

namespace Rennodex.Panel3.Communication
{
    /// <summary>
    ///     Журнал событий эмулятора: все присланные команды – и принятые, и
    ///     отклонённые – ошибки движков и действия.
    /// </summary>
    public static class EmulatorJournal
    {
        /// <summary>
        /// Add compares kinds with == when merging repeats, and only Error raises the error count.
        /// </summary>
        public const string Command = "Command";
        public const string Rejected = "Rejected";
        public const string Error = "Error";
        public const string Fault = "Fault";
        public const string Action = "Action";

        private const int Capacity = 500;
        private const int MaxValueLength = 80;

        private static readonly object Sync = new object();
        private static readonly List<EmulatorJournalEntryProxy> Entries = new List<EmulatorJournalEntryProxy>();
        /// <summary>
        /// Holds ids added or merged since the last TakeChanges; ids evicted by the capacity trim
        /// are removed from it so they are never reported.
        /// </summary>
        private static readonly HashSet<long> Changed = new HashSet<long>();
        /// <summary>
        /// Ids start at 1 and Clear does not reset this counter, so ids are not reused after a
        /// clear.
        /// </summary>
        private static long _lastId;
        private static int _errorCount;
        private static Chromatograph _attached;

        static EmulatorJournal()
        {
            EngineGuard.Failed += (source, e) => Add(Error, source, e.GetType().Name + ": " + e.Message);
        }

        /// <summary>Подписывается на команды эмулятора.</summary>
        public static void Attach(Chromatograph chromatograph)
        {
            // Attaching the same chromatograph again is ignored, so OnCommand is not subscribed
            // twice to it.
            if (chromatograph == null || chromatograph == _attached)
                return;
            _attached = chromatograph;
            chromatograph.CommandReceived += OnCommand;
        }

        private static void OnCommand(EmulatorCommand command)
        {
            // For example, DeviceId "H", DeviceNumber 1, ParamId "Stage" and value 2 give
            // "H1.Stage = 2" followed by the type in parentheses.
            var text = command.DeviceId + command.DeviceNumber + "." + command.ParamId +
                       " = " + Format(command.Value) + " (" + command.Type + ")";
            Add(command.Applied ? Command : Rejected, command.Client, text);
        }

        /// <summary>
        ///     Добавление записи. Подряд идущие повторы объединяет в одну запись со
        ///     счётчиком.
        /// </summary>
        public static void Add(string kind, string source, string text)
        {
            lock (Sync)
            {
                var time = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
                // Counted before the merge check, so each merged repeat still adds to ErrorCount.
                if (kind == Error)
                    _errorCount++;

                var last = Entries.Count > 0 ? Entries[Entries.Count - 1] : null;
                // Only the newest entry is compared: A, B, A gives three entries, while A, A, A
                // gives one entry with Count 3.
                if (last != null && last.Kind == kind && last.Source == source && last.Text == text)
                {
                    last.Count++;
                    last.Time = time;
                    // Marks the merged entry so pollers see the new count and time; the set
                    // ignores an id already present.
                    Changed.Add(last.Id);
                    return;
                }

                var entry = new EmulatorJournalEntryProxy
                {
                    Id = ++_lastId,
                    Time = time,
                    Kind = kind,
                    Source = source,
                    Text = text,
                    Count = 1
                };
                Entries.Add(entry);
                Changed.Add(entry.Id);
                // At most one entry can be over the limit per call, so removing the first keeps
                // 500 entries; the 501st add evicts id 1.
                if (Entries.Count > Capacity)
                {
                    Changed.Remove(Entries[0].Id);
                    Entries.RemoveAt(0);
                }
            }
        }

        /// <summary>Все записи (копии).</summary>
        public static List<EmulatorJournalEntryProxy> GetAll()
        {
            lock (Sync)
                return Entries.Select(Copy).ToList();
        }

        /// <summary>
        ///     Записи, изменившиеся с прошлого вызова, и сброс отметок об изменении.
        /// </summary>
        public static List<EmulatorJournalEntryProxy> TakeChanges()
        {
            lock (Sync)
            {
                // Returns null, not an empty list, when nothing changed, so callers must check for
                // null.
                if (Changed.Count == 0)
                    return null;
                // Result follows Entries order, oldest first.
                var result = Entries.Where(e => Changed.Contains(e.Id)).Select(Copy).ToList();
                Changed.Clear();
                return result;
            }
        }

        public static void Clear()
        {
            lock (Sync)
            {
                // The id counter and the command subscription survive a clear.
                Entries.Clear();
                Changed.Clear();
                _errorCount = 0;
            }
        }

        public static int ErrorCount
        {
            get { lock (Sync) return _errorCount; }
        }

        private static EmulatorJournalEntryProxy Copy(EmulatorJournalEntryProxy entry) =>
            new EmulatorJournalEntryProxy
            {
                Id = entry.Id,
                Time = entry.Time,
                Kind = entry.Kind,
                Source = entry.Source,
                Text = entry.Text,
                Count = entry.Count
            };

        public static string Format(object value)
        {
            string result;
            if (value == null)
                result = "—";
            else if (value is string)
                result = "\"" + value + "\"";
            else if (value is IEnumerable enumerable)
                result = "[" + string.Join("; ",
                    enumerable.Cast<object>().Select(i => Convert.ToString(i, CultureInfo.InvariantCulture))) + "]";
            else
                result = Convert.ToString(value, CultureInfo.InvariantCulture);
            // A 100-character result becomes its first 80 characters plus an ellipsis.
            return result.Length > MaxValueLength ? result.Substring(0, MaxValueLength) + "…" : result;
        }
    }
}
