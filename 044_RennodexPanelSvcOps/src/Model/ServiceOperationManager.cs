/*
 * Keeps the user's smart operations in the profile under the key "ServiceOperations". The manager
 * loads them when it is constructed, adds any embedded presets it has not recorded yet, and writes
 * the result back when presets changed or when the store asks for settings. SmartOperations holds
 * the item list, the ids of presets already added, and the operation selected by id. Its
 * processing engine runs the active items of the selected operation one after another on a worker
 * thread. The run stops at the first item that does not succeed, or when Stop is called.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.SvcOps.Model
{
	public class ServiceOperationsManager : NotifyPropertyChanged
	{
		private readonly IAggregator _aggregator;
		private bool _loadFailed;

		public ServiceOperationsManager(IAggregator aggregator)
		{
			_aggregator = aggregator;
			// Saving is driven by the store's NeedStoreSettings event. Load runs at construction,
			// so the in-memory list is filled before any save can come from the store.
			StoreManager.NeedStoreSettings += OnStoreSettings;
			Load();
		}

		private void OnStoreSettings(object obj)
		{
			Save();
		}

		private void Load()
		{
			var settings = ProfileStorage.Instance["ServiceOperations"];
			try
			{
				// Plugin types are passed as extra known types, so items that plugins define can
				// be read back. An empty profile value gives an empty collection.
				SmartOperations = string.IsNullOrEmpty(settings) ? new SmartOperations() : Serializer.DeserializeFromString<SmartOperations>(settings, ItemTypes);
			}
			catch (Exception exception)
			{
				EventsLogger.Error(this, exception, "{3AB2F8B4-C8A1-46EF-985A-E2EC07A74853}");
				// The flag blocks every later Save, so the unreadable profile value is not
				// overwritten by the empty collection created on the next line.
				_loadFailed = true;
				SmartOperations = new SmartOperations();
			}
			// The deserializer's result may be null, so an empty collection is substituted. Init
			// then gives the engine its aggregator.
			SmartOperations = SmartOperations ?? new SmartOperations();
			SmartOperations.Init(_aggregator);
			if (AddPresets())
				Save();
		}

		/// <summary>
		/// Returns true when the list or the recorded ids changed, so Load knows to save. A preset
		/// whose id is already in AddedPresets is never added again, even if the user deleted that
		/// operation. In that case its missing translations are filled when the operation still
		/// exists.
		/// </summary>
		private bool AddPresets()
		{
			var result = false;
			try
			{
				foreach (var preset in SmartOperationPresets.Load())
				{
					if (SmartOperations.AddedPresets.Contains(preset.Id))
					{
						var operation = SmartOperations.Items.FirstOrDefault(o => o.Id == preset.Id);
						if (operation != null && SmartOperationPresets.FillTranslations(operation, preset))
							result = true;
						continue;
					}
					SmartOperations.AddedPresets.Add(preset.Id);
					result = true;
					// The id is recorded even when an item with the same id already exists. That
					// existing item is kept, and the preset is not added beside it.
					if (!SmartOperations.Items.Any(o => o.Id == preset.Id))
						SmartOperations.Items.Add(preset);
				}
			}
			catch (Exception exception)
			{
				EventsLogger.Error(this, exception, "{C5A1E7D2-6B3F-4E09-8A24-F1D3B7C9E650}");
			}
			return result;
		}

		private void Save()
		{
			// A profile that could not be read is kept as stored.
			if (_loadFailed)
				return;
			try
			{
				ProfileStorage.Instance["ServiceOperations"] = Serializer.SerializeToStrig<SmartOperations>(SmartOperations, ItemTypes);
			}
			catch (Exception exception)
			{
				EventsLogger.Error(this, exception, "{7C1E0F3A-2B5D-4E8A-9F6C-1D2A3B4C5E6F}");
			}
		}

		/// <summary>
		/// Built anew on each call from the loaded plugins. Each plugin type appears once, however
		/// many plugin instances share it.
		/// </summary>
		private static Type[] ItemTypes => SmartOperationPluginManager.Instance.Plugins.Select(p => p.GetType()).Distinct().ToArray();

		public const string SmartOperationsPropertyName = "SmartOperations";
		private SmartOperations _smartOperations = new SmartOperations();

		public SmartOperations SmartOperations
		{
			get => _smartOperations;
			set => SetProperty(ref _smartOperations, value, SmartOperationsPropertyName);
		}
	}

	public class SmartOperations : NotifyPropertyChanged
	{
		public SmartOperations()
		{
			// Field initializers run before this body, so the engine starts with the default empty
			// operation until a selection is made.
			Engine = new SmartOperationsProcessingEngine(SmartOperation);
			Items.CollectionChanged += ItemsCollectionChanged;
		}

		/// <summary>
		/// SmartOperationId may be set before a matching item is in Items. This handler finishes
		/// that pending selection as soon as an item with the stored id is added, and does nothing
		/// once it matches.
		/// </summary>
		private void ItemsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
		{
			if (_smartOperationId == null || SmartOperation?.Id == _smartOperationId)
				return;
			var operation = e.NewItems?.OfType<SmartOperation>().FirstOrDefault(o => o.Id == _smartOperationId);
			if (operation != null)
				SmartOperation = operation;
		}

		public void Init(IAggregator aggregator)
		{
			Engine.Aggregator = aggregator;
		}

		public ObservableCollection<SmartOperation> Items { get; } = new ObservableCollection<SmartOperation>();
		public List<string> AddedPresets { get; } = new List<string>();

		private string? _smartOperationId;

		[System.Xml.Serialization.XmlIgnore]
		public SmartOperation SmartOperation
		{
			get => _smartOperation;
			private set
			{
				SetProperty(ref _smartOperation, value, SmartOperationPropertyName);
				// Keeps the engine pointed at the selected operation, so Start always runs what is
				// shown as selected.
				Engine.SmartOperation = value;
			}
		}

		public string? SmartOperationId
		{
			get => SmartOperation?.Id;
			set
			{
				// The id is kept even when no item matches yet, so ItemsCollectionChanged can
				// resolve it later. The getter still reports the current selection's id.
				_smartOperationId = value;
				var operation = Items.FirstOrDefault(o => o.Id == value);
				if (operation != null)
					SmartOperation = operation;
				RaisePropertyChanged(nameof(SmartOperationId));
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public SmartOperationsProcessingEngine Engine { get; private set; }

		public const string SmartOperationPropertyName = "SmartOperation";
		private SmartOperation _smartOperation = new SmartOperation();
	}

	public class SmartOperationsProcessingEngine : NotifyPropertyChanged
	{
		private volatile bool _stopPending;
		private volatile bool _isRunning;
		private SmartOperationItem? _currentItem;

		public SmartOperationsProcessingEngine(SmartOperation smartOperation)
		{
			_smartOperation = smartOperation;
		}

		public SmartOperation SmartOperation
		{
			get => _smartOperation;
			set => SetProperty(ref _smartOperation, value, SmartOperationsPropertyName);
		}

		public void Start()
		{
			// _isRunning is set before the thread starts, so a Stop that comes in right after
			// Start sees a run in progress and leaves IsBusy alone.
			_stopPending = false;
			_isRunning = true;
			PanelThreadHelper.StartThread(Work, GetType().Name);
		}

		private void Work()
		{
			_smartOperation.IsBusy = true;
			try
			{
				// Results of all items in every section are cleared first. Items skipped after a
				// stop then show no result from an earlier run.
				foreach (var item in _smartOperation.Sections.SelectMany(s => s.Items))
					item.ResetResult();
				foreach (var context in _smartOperation.Sections)
				{
					if (_stopPending)
						break;
					foreach (var item in context.Items)
					{
						if (_stopPending)
							break;
						if (!item.IsActive)
							continue;
						_currentItem = item;
						item.Init(Aggregator);
						// Each item receives the current aggregator just before it runs. Any
						// status other than Succided, such as Error or Failed, ends the whole run
						// after this item.
						if (item.Work().Status != ProcessingStatus.Succided)
							_stopPending = true;
					}
				}
			}
			catch (Exception exception)
			{
				EventsLogger.Error(this, exception, "{DB5D2961-0573-48B9-B372-A5630E8016FA}");
			}
			finally
			{
				// Runs even after an exception, so the operation never stays marked busy once the
				// thread ends.
				_currentItem = null;
				_smartOperation.IsBusy = false;
				_isRunning = false;
			}
		}

		public void Stop()
		{
			_stopPending = true;
			(_currentItem as IInterruptibleProcessingItem)?.Interrupt();
			// When no run is active, only the busy mark is cleared.
			if (!_isRunning && _smartOperation != null)
				_smartOperation.IsBusy = false;
		}

		public const string SmartOperationsPropertyName = "SmartOperations";

		public const string AggregatorPropertyName = "Aggregator";
		private IAggregator? _aggregator;
		private SmartOperation? _smartOperation;

		public IAggregator? Aggregator
		{
			get => _aggregator;
			set => SetProperty(ref _aggregator, value, AggregatorPropertyName);
		}
	}
}
