/*
 * Displays the process engine's message log. A handler on ProcessEngine.Instance.Messages copies
 * the collection into an array and announces a change to Log. The Log getter walks that copy
 * lazily, counting messages and noting any Error, then raises change notifications and LogUpdated.
 * Clicking a message's button or text runs its Action and removes the message from the engine's
 * collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Rennodex.Chromatogram.Manager;
using Rennodex.Chromatogram.Model;
using CommonEngineEx.Classes;
using MessageType = Rennodex.Chromatogram.Model.MessageType;

namespace Rennodex.CommonEngineEx.UserControls
{
	/// <summary>
	/// Interaction logic for ViewerLog.xaml
	/// </summary>
    public partial class ViewerLog : INotifyPropertyChanged
    {
        public event Action LogUpdated;

        public int Count { get; private set; }

	    Message[] Snapshot { get; set; }
		public ViewerLog()
		{
			InitializeComponent();
            Snapshot = new Message[0];
		    SubscribeProcessEngine();
		}

        public void SubscribeProcessEngine(bool flg = true)
        {
            // Detaching first means repeated calls leave at most one subscription, and passing
            // false only detaches.
            ProcessEngine.Instance.Messages.PropertyChanged -= LogsPropertyChanged;

            if (flg == true)
            {
                ProcessEngine.Instance.Messages.PropertyChanged += LogsPropertyChanged;
            }
        }

        void LogsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
		{
            Messages logs = sender as Messages;
		    if (logs == null) return;

            // The copy is taken under the collection's SyncRoot, so Log iterates an array that
            // later changes to the collection do not alter.
            lock (logs.SyncRoot)
            {
                Snapshot = logs.ToArray();
            }
            OnPropertyChanged("Log");
		}

		public IEnumerable<Message> Log
		{
		    get
		    {
		        // Because this is an iterator, the code after the loop runs only when a caller
		        // enumerates the sequence to its end.
		        var haveLogMessages = HaveLogMessages;
		        var haveCriticalMessages = HaveCriticalMessages;
                // Old flag values are captured before the reset so notifications fire only on a
                // real change. A log that still holds an error goes false then back to true, and
                // raises no HaveCriticalMessages event.
                HaveCriticalMessages = false;

		        int count = 0;
                // The local reference keeps the loop on one array even if a new snapshot is
                // assigned mid-enumeration.
                var snap = Snapshot;
		        foreach (var m in snap)
		        {
		            count++;
                    if (m.Type == MessageType.Error)
                    {
                        HaveCriticalMessages = true;
                    }

                    yield return m;
		        }
                snap = null;
                Count = count;
                OnPropertyChanged("Count");

                // The field is set directly rather than through the setter, so no HaveNewMessage
                // notification is raised here.
                _haveNewMessage = HaveLogMessages;
                if (HaveLogMessages != haveLogMessages) OnPropertyChanged("HaveLogMessages");
                if (HaveCriticalMessages != haveCriticalMessages) OnPropertyChanged("HaveCriticalMessages");

                if (LogUpdated != null)
		            LogUpdated();
		    }
		}
        
		private bool _haveNewMessage = false;
		public bool HaveNewMessage
		{
			get { return _haveNewMessage; }
			set
			{
				_haveNewMessage = value;
				OnPropertyChanged("HaveNewMessage");
			}
		}
		public bool HaveLogMessages { get { return Count > 0; } }

        public bool HaveCriticalMessages { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

        private void ButtonClick(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (!button.IsNull())
            {
                var message = button.Tag as Message;
                if (!message.IsNull())
                {
                    if (!message.Action.IsNull())
                    {
                        // The action runs before removal, so the message stays listed if Action
                        // throws.
                        message.Action();
                        ProcessEngine.Instance.Messages.Remove(message);
                    }
                }
            }
        }

        private void TextBlockMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var tb = sender as TextBlock;
            if (!tb.IsNull())
            {
                var message = tb.Tag as Message;
                if (!message.IsNull())
                {
                    if (!message.Action.IsNull())
                    {
                        message.Action();
                        ProcessEngine.Instance.Messages.Remove(message);
                    }
                }
            }
        }


    }
}
