/*
 * A named, serializable sequence of events run in order on a worker thread. Every event added to
 * Events is initialized with the operation's aggregator and its single shared Cancellation object,
 * and is wired to read variables from all variable-container events. Each event is also watched
 * for parameter changes, so that synchronized events follow a device-number change together. Start
 * queues Work, which walks the events until Stop sets the cancellation flag, and IsBusy tracks a
 * run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Serialization;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;

namespace Rennodex.Panel.SvcOps
{
	/// <summary>
	/// XmlSerializer needs every concrete event type listed in order to read and write the
	/// polymorphic Events collection.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(WaitValueEvent))]
	[XmlInclude(typeof(StageWaitEvent))]
	[XmlInclude(typeof(SetParamEvent))]
	[XmlInclude(typeof(TimeWaitEvent))]
	[XmlInclude(typeof(CommandEvent))]
	[XmlInclude(typeof(GetParamValueEvent))]
	[XmlInclude(typeof(WaitUserActivityEvent))]
	[XmlInclude(typeof(VariablesEvent))]
	public class ServiceOperation : NotifyPropertyChanged
	{
		private readonly ObservableCollection<ServiceOperationEvent> _events = new ObservableCollection<ServiceOperationEvent>();
		private readonly Cancellation _cancellation = new Cancellation();
		private readonly object _runLock = new object();

		private Instrument.Aggregator.Aggregator _aggregator;
		private string _name = "ServiceOperation_NewOperation";
		private string _id = Guid.NewGuid().ToString("B");
		private string _icon;
		private bool _isBusy;
		private bool _isSelected;

		public ServiceOperation()
		{
			_events.CollectionChanged += EventsCollectionChanged;
		}

		private void EventsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				// Events added before Init receive the current aggregator, which may be null; Init
				// later re-initializes all of them.
				e.NewItems.OfType<ServiceOperationEvent>().ProcessAll(ev => ev.Init(_aggregator, _cancellation));
				e.NewItems.OfType<IVariableDependentEvent>().ProcessAll(ev => ev.OnGetValues += GetVariables);
				e.NewItems.OfType<ParamDependentEvent>().ProcessAll(ev => ev.ParamIdChanged += ParamIdChanged);
			}

			if (e.OldItems != null)
			{
				// Removed events are unsubscribed but not de-initialized.
				e.OldItems.OfType<IVariableDependentEvent>().ProcessAll(ev => ev.OnGetValues -= GetVariables);
				e.OldItems.OfType<ParamDependentEvent>().ProcessAll(ev => ev.ParamIdChanged -= ParamIdChanged);
			}
		}

		private void ParamIdChanged(ParamDependentEvent ev, ServiceParamId oldParamId, ServiceParamId newParamId)
		{
			// Propagation happens only for device-synchronized events whose change keeps the
			// device id, for example device X number 1 changed to number 2.
			if (!ev.IsDeviceSynchronized)
				return;

			if (oldParamId.DeviceId != newParamId.DeviceId)
				return;

			// Every synchronized event still on the old device id and number moves to the new
			// number while keeping its own parameter, so events on X #1 follow to X #2.
			var toChange = _events.OfType<ParamDependentEvent>().Where(e => e.IsDeviceSynchronized && 
				e.ParamId.DeviceId == oldParamId.DeviceId && e.ParamId.DeviceNumber == oldParamId.DeviceNumber).ToArray();
			foreach (var e in toChange)
			{
				try
				{
					// ReSharper disable once DelegateSubtraction
					e.ParamIdChanged -= ParamIdChanged;

					// The handler is detached while ParamId is set, so the change does not
					// re-enter this method, and finally reattaches it even if the setter throws.
					e.ParamId = new ServiceParamId
					{
						DeviceId = newParamId.DeviceId,
						DeviceNumber = newParamId.DeviceNumber,
						ParamId = e.ParamId.ParamId
					};
				}
				finally
				{
					e.ParamIdChanged += ParamIdChanged;
				}
			}
		}

		/// <summary>
		/// Lazily concatenates the variables of every variables-container event, in event order.
		/// </summary>
		internal IEnumerable<Variable> GetVariables()
		{
			return _events.OfType<IVariablesContainerEvent>().SelectMany(ev => ev.GetVariables());
		}

		public void Init(Instrument.Aggregator.Aggregator aggregator)
		{
			_aggregator = aggregator;
			foreach (var e in _events)
				e.Init(aggregator, _cancellation);
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				SetProperty(ref _name, value, nameof(Name));
			}
		}

		public string Icon
		{
			get
			{
				return _icon;
			}
			set
			{
				SetProperty(ref _icon, value, nameof(Icon));
			}
		}

		public string Id
		{
			get
			{
				return _id;
			}
			set
			{
				SetProperty(ref _id, value, nameof(Id));
			}
		}

		[XmlIgnore]
		public bool IsBusy
		{
			get
			{
				return _isBusy;
			}
			set
			{
				SetProperty(ref _isBusy, value, nameof(IsBusy));
			}
		}

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				SetProperty(ref _isSelected, value, nameof(IsSelected));
			}
		}

		public ObservableCollection<ServiceOperationEvent> Events
		{
			get
			{
				return _events;
			}
		}

		/// <summary>
		/// The flag is cleared before queuing so a Stop from an earlier run does not end the new
		/// one at once; Start while a run is still executing is ignored.
		/// </summary>
		public void Start()
		{
			lock (_runLock)
			{
				if (_isBusy)
					return;
				IsBusy = true;
			}
			_cancellation.IsCancelled = false;
			PanelThreadHelper.QueueUserWorkItem(Work);
		}

		public void Stop()
		{
			_cancellation.IsCancelled = true;
		}

		private void Work()
		{
			IsBusy = true;

			try
			{
				// Cancellation is checked before each event, so Stop ends the run between events;
				// inactive events are skipped but do not end it.
				foreach (var e in _events.TakeWhile(@event => !_cancellation.IsCancelled))
				{
					if (!e.IsActive)
						continue;

					e.Work();
				}
			}
			finally
			{
				// IsBusy is cleared even when an event throws, which lets Start run again.
				IsBusy = false;
			}
		}
	}
}
