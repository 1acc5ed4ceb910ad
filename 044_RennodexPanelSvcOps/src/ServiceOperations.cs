/*
 * Process-wide list of service operations, persisted as one .sop file per operation, named by its
 * Id, in a shared data folder. The constructor loads the files after first writing any built-in
 * operations that have no file yet, and keeps at most one operation selected. Selection drives
 * ActiveOperation: when an operation's IsSelected turns true, every other operation is deselected
 * and it becomes active. Save writes all operations back, and RemoveOperation deletes the file and
 * selects the last remaining operation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.SvcOps
{
	public class ServiceOperations : NotifyPropertyChanged
	{
		private static ServiceOperations _instance;

		/// <summary>
		/// Created on first access, which also loads the folder.
		/// </summary>
		public static ServiceOperations Instance => _instance ?? (_instance = new ServiceOperations());

		private const string OperationExtension = ".sop";

		private static string _operationsFolder;

		/// <summary>
		/// Folder is CommonApplicationData/Rennodex/&lt;entry assembly name&gt;/ServiceOperations,
		/// computed once and cached.
		/// </summary>
		private static string GetOperationsFolder()
		{
			if (!string.IsNullOrEmpty(_operationsFolder))
				return _operationsFolder;

			var assembly = Assembly.GetEntryAssembly();
			
			_operationsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), 
				"Rennodex", assembly.GetName().Name, "ServiceOperations");

			try
			{
				// Creation errors are swallowed; the path is still returned and cached.
				Directory.CreateDirectory(_operationsFolder);
			}
			catch
			{
				// ignored
			}

			return _operationsFolder;
		}

		private readonly ObservableCollection<ServiceOperation> _operations = new ObservableCollection<ServiceOperation>();

		/// <summary>
		/// Each entry is a serialized ServiceOperation that PreparePermanentOperations writes out.
		/// </summary>
		private readonly byte[][] _permanentOperations = new byte[][]
		{
		};

		private ServiceOperations()
		{
			// Subscribing before Load makes every loaded operation report its PropertyChanged
			// here.
			_operations.CollectionChanged += OperationsCollectionChanged;
			Load();

			ActiveOperation = _operations.FirstOrDefault(o => o.IsSelected);
		}

		private void OperationsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
				e.NewItems.OfType<ServiceOperation>().ProcessAll(SubscribeItem);

			if (e.OldItems != null)
				e.OldItems.OfType<ServiceOperation>().ProcessAll(UnsubscribeItem);
		}

		private void SubscribeItem(ServiceOperation operation)
		{
			operation.PropertyChanged += OperationPropertyChanged;
		}

		private void UnsubscribeItem(ServiceOperation operation)
		{
			operation.PropertyChanged -= OperationPropertyChanged;
		}

		private void OperationPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != nameof(ServiceOperation.IsSelected))
				return;

			if (!(sender is ServiceOperation arg))
				return;

			// Deselection is ignored, so ActiveOperation only changes when some operation becomes
			// selected.
			if (!arg.IsSelected)
				return;

			foreach (var item in _operations.Where(o => o != arg).ToArray())
				item.IsSelected = false;

			ActiveOperation = arg;
		}

		public IEnumerable<ServiceOperation> Operations => _operations;

		public ServiceOperation ActiveOperation
		{
			get
			{
				return _activeOperation;
			}
			set
			{
				SetProperty(ref _activeOperation, value, nameof(ActiveOperation));
			}
		}

		private ServiceOperation _activeOperation;

		public ServiceOperation AddNewOperation()
		{
			var result = new ServiceOperation();
			_operations.Add(result);
			// Setting IsSelected runs OperationPropertyChanged, which deselects the rest.
			result.IsSelected = true;
			ActiveOperation = result;
			return result;
		}

		public void RemoveOperation(ServiceOperation operation)
		{
			try
			{
				_operations.Remove(operation);

				try
				{
					// Delete errors are ignored and do not stop the reselection below.
					File.Delete(GetOperationFileName(operation));
				}
				catch
				{
					// ignored
				}

				// The last remaining operation is selected, which makes it active through the
				// selection handler; with none left, nothing more happens.
				operation = _operations.LastOrDefault();

				if (operation == null)
					return;

				operation.IsSelected = true;
			}
			catch (Exception)
			{
				// ignored
			}
		}

		private void Load()
		{
			PreparePermanentOperations();

			// Unreadable files are logged and skipped, so one bad file does not stop the rest.
			foreach (var fileName in Directory.EnumerateFiles(GetOperationsFolder(), "*" + OperationExtension))
			{
				try
				{
					_operations.Add(Serializer.DeserializeFromFile<ServiceOperation>(fileName));
				}
				catch (Exception exc)
				{
					EventsLogger.Error(this, exc, "{B4EBE957-1C57-43AA-AA2A-A7D7BCC56CAF}");
				}
			}

			// If several loaded files say selected, only the first in enumeration order stays
			// selected.
			var selected = Operations.FirstOrDefault(o => o.IsSelected);
			foreach (var operation in Operations
				.Where(o => o != selected).ToArray())
			{
				operation.IsSelected = false;
			}
		}

		public void Save()
		{
			foreach (var operation in _operations)
			{
				try
				{
					// Each failure is logged, and the loop goes on to the next operation.
					Serializer.SerializeToFile(operation, GetOperationFileName(operation));
				}
				catch (Exception exc)
				{
					EventsLogger.Error(this, exc, "{FDA728E4-089D-497D-83C5-D2C9089B6E3C}");
				}
			}
		}

		private static string GetOperationFileName(ServiceOperation operation)
		{
			return Path.Combine(GetOperationsFolder(), operation.Id + OperationExtension);
		}

		private void PreparePermanentOperations()
		{
			foreach (var b in _permanentOperations)
			{
				using (var stream = new MemoryStream(b))
				{
					try
					{
						var op = Serializer.DeserializeFromStream<ServiceOperation>(stream);

						// An existing file with the same Id is kept, so a built-in operation never
						// overwrites a saved one; deserialization or write errors skip the entry.
						if (File.Exists(GetOperationFileName(op)))
							continue;

						Serializer.SerializeToFile(op, GetOperationFileName(op));
					}
					catch
					{
						// ignored
					}
				}
			}
		}
	}

}
