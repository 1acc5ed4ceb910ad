/*
 * Tracks a set of Process objects and reports a change whenever the Value of any Extra under them
 * changes. Add hooks the process, its Extras collection and each Extra already in it. Extras added
 * later are hooked through CollectionChanged, and a replaced Extras collection is hooked through
 * the process's "Extras" notification. The re-raised event uses the owning Process as sender, and
 * its args carry the Extra, with the Extra's Key as the property name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Rennodex.Chromatogram.Model;
using Rennodex.Chromatogram.Model.Helpers;

namespace CommonEngineEx.Classes
{
	public class ProcessWatcher : INotifyPropertyChanged
	{
		private List<Process> Process { get; set; }

		public ProcessWatcher()
		{
			Process = new List<Process>();
		}

		public void Add(Process process)
		{
			Process.Add(process);
			Subscribe(process);
		}

		private void Subscribe(Process process, bool flg = true)
		{
			// Detaching first means a repeated call never attaches the handler twice, and flg
			// false leaves it detached.
			process.PropertyChanged -= process_PropertyChanged;
			if (flg)
			{
				process.PropertyChanged += process_PropertyChanged;
			}
			Subscribe(process.Extras, flg);
		}

		private void process_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Extras")
			{
				Subscribe(((Process)sender).Extras);
			}
		}

		private void Subscribe(Extras extras, bool flg = true)
		{
			if (extras == null)
				return;
			extras.CollectionChanged -= ExtrasCollectionChanged;
			if (flg)
			{
				extras.CollectionChanged += ExtrasCollectionChanged;
			}
			foreach (var extra in extras)
			{
				Subscribe(extra, flg);
			}
		}

		private void Subscribe(Extra extra, bool flg = true)
		{
			extra.PropertyChanged -= ExtraPropertyChanged;
			if (flg)
			{
				extra.PropertyChanged += ExtraPropertyChanged;
			}
		}

		private void ExtrasCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only added items are hooked here, and a change that adds nothing has null NewItems.
			if (e.NewItems == null)
				return;
			foreach (var extra in e.NewItems)
			{
				Subscribe((Extra)extra);
			}
		}

		private void ExtraPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Value")
			{
				// The owner is found from the Extra itself, so the event's sender is the Process
				// rather than the Extra.
				var extra = sender as Extra;
				if (extra != null)
					OnPropertyChanged(extra.FindOwner<Process>(), extra);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(object sender, Extra extra)
		{
			var eh = PropertyChanged;
			if (eh != null)
				eh(sender, new PWPropertyChangedEventArgs(extra));
		}
	}

	public class PWPropertyChangedEventArgs : PropertyChangedEventArgs
	{
		public Extra Extra { get; private set; }

		public PWPropertyChangedEventArgs(Extra extra)
			: base(extra.Key)
		{
			Extra = extra;
		}

	}
}
