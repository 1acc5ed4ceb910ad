/*
 * Shows the engine's message log. It keeps an array copy of the ProcessEngine message collection,
 * taken under the collection's SyncRoot lock whenever that collection raises PropertyChanged. The
 * lazily enumerated Log property recomputes Count and the critical flag from that copy, then
 * raises change notifications and LogUpdated. Clicking a message's button or text runs its Action
 * and removes the message from the engine.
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
using Rennodex.CommonEngine.Classes;
using Rennodex.Converter.Common.CommonControls;
using Button = System.Windows.Controls.Button;

namespace Rennodex.Analytic3.UserControls
{
	/// <summary>
	///     Логгер, выводящий все логи движка
	/// </summary>
	public partial class ViewerLog : INotifyPropertyChanged
	{
		private bool _haveNewMessage;

		public ViewerLog()
		{
			InitializeComponent();
			// An empty snapshot lets Log enumerate to nothing before the first engine notification
			// arrives.
			Snapshot = new Message[0];
			SubscribeProcessEngine();
		}

		public void SubscribeProcessEngine(bool flg = true)
		{
			// The handler is always detached first, so repeated calls never subscribe twice;
			// passing false only unsubscribes.
			ProcessEngine.Instance.Messages.PropertyChanged -= LogsPropertyChanged;
			if (flg)
			{
				ProcessEngine.Instance.Messages.PropertyChanged += LogsPropertyChanged;
			}
		}

		private void LogsPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			var messages = sender as Messages;
			if (messages == null)
			{
				return;
			}
			// The copy is taken under the collection's own SyncRoot so the engine cannot change it
			// mid-copy, and later enumeration of Log runs on the array without holding the lock.
			lock (((SynchronizedCollection<Message>)messages).SyncRoot)
			{
				Snapshot = messages.ToArray();
			}
			OnPropertyChanged("Log");
		}

		private Message[] Snapshot { get; set; }
		/// <summary>
		/// This is an iterator. Count and HaveCriticalMessages only change while a consumer
		/// enumerates it, and the notifications after the loop fire only once enumeration runs to
		/// the end.
		/// </summary>
		public IEnumerable<Message> Log
		{
			get
			{
				// Previous values are captured before Count is reset, so change notifications fire
				// only when a flag actually flips.
				var haveLogMessages = HaveLogMessages;
				var haveCriticalMessages = HaveCriticalMessages;
				Count = 0;
				HaveCriticalMessages = false;
				foreach (var message in Snapshot)
				{
					Count++;
					if (message.Type == MessageType.Critical)
					{
						HaveCriticalMessages = true;
					}
					yield return message;
				}
				OnPropertyChanged("Count");
				// The backing field is set directly, so this change raises no HaveNewMessage
				// notification.
				_haveNewMessage = HaveLogMessages;
				if (HaveLogMessages != haveLogMessages)
				{
					OnPropertyChanged("HaveLogMessages");
				}
				if (HaveCriticalMessages != haveCriticalMessages)
				{
					OnPropertyChanged("HaveCriticalMessages");
				}
				if (LogUpdated != null)
				{
					LogUpdated();
				}
			}
		}

		public bool HaveNewMessage
		{
			get { return _haveNewMessage; }
			set
			{
				_haveNewMessage = value;
				OnPropertyChanged("HaveNewMessage");
			}
		}

		public bool HaveLogMessages
		{
			get { return Count > 0; }
		}

		public bool HaveCriticalMessages { get; private set; }

		public event Action LogUpdated;

		public event PropertyChangedEventHandler PropertyChanged;

		[Localizable(false)]
		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private void ButtonClick(object sender, RoutedEventArgs e)
		{
			var btn = sender as Button;
			if (Common.IsNull(btn))
			{
				return;
			}
			var msg = btn.Tag as Message;
			if (Common.IsNull(msg))
			{
				return;
			}
			if (Common.IsNull(msg.Action))
			{
				return;
			}
			// The Action runs before the message is removed from the engine's collection.
			msg.Action();
			ProcessEngine.Instance.Messages.Remove(msg);
		}

		private void TextBlockMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var btn = sender as TextBlock;
			if (Common.IsNull(btn))
			{
				return;
			}
			var msg = btn.Tag as Message;
			if (Common.IsNull(msg))
			{
				return;
			}
			if (Common.IsNull(msg.Action))
			{
				return;
			}
			msg.Action();
			ProcessEngine.Instance.Messages.Remove(msg);
		}

		public int Count { get; private set; }
	}

	/// <summary>
	/// Chooses ActionTemplate for messages that carry an Action; null, non-Message items and
	/// messages without an Action get DefaultTemplate.
	/// </summary>
	public class ActionTemplateSelector : TemplateSelector
	{
		public DataTemplate DefaultTemplate { get; set; }
		public DataTemplate ActionTemplate { get; set; }

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			var message = item as Message;
			if (Common.IsNull(message))
			{
				return DefaultTemplate;
			}
			if (!Common.IsNull(message.Action))
			{
				return ActionTemplate;
			}
			return DefaultTemplate;
		}
	}
}
