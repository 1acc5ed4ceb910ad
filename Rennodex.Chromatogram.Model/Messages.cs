using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Rennodex.Chromatogram.Model.Helpers;

namespace Rennodex.Chromatogram.Model
{
    public enum MessageType
    {
        Warning,
        Error
    }

    /// <summary>One message a plugin reported: error (with its exception) or warning (with an operation offered).</summary>
    public class Message
    {
        public MessageType Type { get; set; }
        /// <summary>The text; "text@caption" names the caption of the operation offered.</summary>
        public string Description { get; set; }
        public Exception Exception { get; set; }
        public Action Action { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }

    /// <summary>
    /// The messages of processing runs, kept in order. Plugins add to it from the processing thread: every change is
    /// made under SyncRoot and reported by PropertyChanged, so readers take a copy under the same lock.
    /// </summary>
    public class Messages : Collection<Message>, ILog, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public object SyncRoot
        {
            get { return ((ICollection)this).SyncRoot; }
        }

        public void Error(string message, Exception exception)
        {
            Add(new Message { Type = MessageType.Error, Description = message, Exception = exception });
        }

        public void Warn(string message, Action action)
        {
            Add(new Message { Type = MessageType.Warning, Description = message, Action = action });
        }

        protected override void InsertItem(int index, Message item)
        {
            lock (SyncRoot) base.InsertItem(index, item);
            PropertyChanged.Raise(this, "Items");
        }

        protected override void RemoveItem(int index)
        {
            lock (SyncRoot) base.RemoveItem(index);
            PropertyChanged.Raise(this, "Items");
        }

        protected override void SetItem(int index, Message item)
        {
            lock (SyncRoot) base.SetItem(index, item);
            PropertyChanged.Raise(this, "Items");
        }

        protected override void ClearItems()
        {
            lock (SyncRoot) base.ClearItems();
            PropertyChanged.Raise(this, "Items");
        }
    }
}
