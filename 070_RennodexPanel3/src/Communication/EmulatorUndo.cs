/*
 * Holds a bounded undo history of emulator edits in a lock-guarded linked list used as a stack.
 * Push appends an entry carrying a restore delegate, and Undo pops the newest entry and runs its
 * delegate outside the lock. With coalesce set, a push matching the top entry's kind and subject
 * less than 3 s after that entry's last touch only refreshes its time. The top entry therefore
 * keeps the restore action of the first edit in the burst, and one undo reverts the whole burst.
 */
using System;
using System.Collections.Generic;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel3.Communication
{
    /// <summary>
    ///     Стек отмены правок эмулятора: каждая применённая правка кладёт своё
    ///     действие отката. Подряд идущие правки одного вида и объекта в пределах
    ///     нескольких секунд при coalesce склеиваются в одну запись. Глубина ограничена.
    /// </summary>
    public static class EmulatorUndo
    {
        /// <summary>
        /// Beyond 30 entries the oldest is dropped, so only the 30 newest edits can be undone.
        /// </summary>
        private const int MaxDepth = 30;
        private const int CoalesceSeconds = 3;

        private class Entry
        {
            public string Kind;
            public string Subject;
            public Action Restore;
            public DateTime Time;
        }

        private static readonly LinkedList<Entry> Entries = new LinkedList<Entry>();

        public static void Push(string kind, string subject, Action restore, bool coalesce = false)
        {
            lock (Entries)
            {
                var top = Entries.Last?.Value;
                // Pushes at 0 s, 2 s and 4 s all merge, because each gap is measured from the last
                // refresh; a gap of 3 s or more starts a new entry.
                if (coalesce && top != null && top.Kind == kind && top.Subject == subject &&
                    (DateTime.UtcNow - top.Time).TotalSeconds < CoalesceSeconds)
                {
                    // The restore delegate of the merged push is discarded.
                    top.Time = DateTime.UtcNow;
                    return;
                }

                Entries.AddLast(new Entry {Kind = kind, Subject = subject, Restore = restore, Time = DateTime.UtcNow});
                if (Entries.Count > MaxDepth)
                    Entries.RemoveFirst();
            }
        }

        /// <summary>True – была правка, и её откат выполнен.</summary>
        public static bool Undo(out string kind, out string subject)
        {
            Entry entry;
            lock (Entries)
            {
                // The entry is removed under the lock, but Restore runs after the lock is
                // released, so a slow Restore or one that pushes does not hold the lock.
                entry = Entries.Last?.Value;
                if (entry != null)
                    Entries.RemoveLast();
            }

            kind = entry?.Kind;
            subject = entry?.Subject;
            if (entry == null)
                return false;
            try
            {
                entry.Restore();
            }
            catch (Exception e)
            {
                // A failing restore is only logged; the entry is already gone and Undo still
                // returns true.
                EventsLogger.Error("EmulatorUndo", e, "{8D1F3A6C-5B92-4E07-A4C8-1F7E0D2B6953}");
            }

            return true;
        }

        public static int Count
        {
            get { lock (Entries) return Entries.Count; }
        }

        public static string LastKind
        {
            // Null when the history is empty.
            get { lock (Entries) return Entries.Last?.Value.Kind; }
        }

        /// <summary>Объект последней правки.</summary>
        public static string LastSubject
        {
            get { lock (Entries) return Entries.Last?.Value.Subject; }
        }

        public static void Clear()
        {
            lock (Entries)
                Entries.Clear();
        }
    }
}
