/*
 * Keeps a list of CLD maintenance operations, each tied to a limit parameter and a counter
 * parameter of the instrument, and persists it in the instrument's settings. When the instrument
 * reports all parameters loaded, saved operations are restored from settings, deduplicated, and
 * the five fixed CLD pairs are bound to live parameters or dropped. Later additions and removals
 * in the parameter collection rebind or unbind matching operations. Changes in the operations go
 * through a ChangeTracker to a one-shot timer, which asks StoreManager to store settings; the
 * NeedStoreSettings handler then writes the serialized list under the class name key.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel3.Maintenance.Helpers;
using Rennodex.Panel3.Maintenance.Operations;

namespace Rennodex.Panel.CLD.Maintenance
{
    /// <summary>
    /// Treats two operations as equal when their OperationId values match; both arguments must be
    /// non-null, since each is dereferenced.
    /// </summary>
    internal class OperationsComparer : IEqualityComparer<CldMaintenanceOperation>
    {
        #region Implementation of IEqualityComparer<in MaintenanceOperation>

        public bool Equals(CldMaintenanceOperation x, CldMaintenanceOperation y)
        {
            return x.OperationId == y.OperationId;
        }

        public int GetHashCode(CldMaintenanceOperation obj)
        {
            return obj.OperationId.GetHashCode();
        }

        #endregion
    }

    internal class CldMaintenanceManager : IDisposable
    {
        #region Fields

        private readonly Instrument _instrument;
        private readonly ObservableCollection<MaintenanceOperation> _operations = new ObservableCollection<MaintenanceOperation>();
        private readonly ChangeTracker _tracker;
        private readonly Timer _serializeTimer;

        #endregion

        #region Constructors

        public CldMaintenanceManager(Instrument instrument)
        {
            _instrument = instrument;
            _instrument.AllParametersLoaded += InstrumentAllParametersLoaded;
            _instrument.Params.CollectionChanged += ParamsCollectionChanged;

            StoreManager.NeedStoreSettings += StoreSettings;

            // The tracker watches the operations collection, including properties of type Param,
            // and raises Changed when any of them change.
            _tracker = new ChangeTracker(_operations, includedPropertyTypes: new[] { typeof(Param) }, notifyDelay: 50);
            _tracker.Changed += OperationChanged;
            // Built with only a callback, this timer stays idle until OperationChanged arms it.
            _serializeTimer = new Timer(Save);
        }

        private void Save(object state)
        {
            // Runs on a thread-pool thread when the timer fires.
            StoreManager.StoreSettings(this, true);
        }

        private void OperationChanged(object sender, EventArgs e)
        {
            // A due time of 1000 ms with period 0 makes a one-shot timer; each new change restarts
            // the countdown, so a burst of changes yields one save about a second after the last.
            _serializeTimer.Change(1000, 0);
        }

        private void StoreSettings(object obj)
        {
            // An empty list writes nothing, so any previously stored value in Settings stays as it
            // was.
            if (Operations == null || Operations.Count == 0)
            {
                return;
            }
            _instrument.Settings[nameof(CldMaintenanceManager)] = MaintenanceSerializer.Serialize(Operations);
        }

        #endregion

        #region Private

        private void InstrumentAllParametersLoaded(IInstrument obj)
        {
            CreateOperations();
        }

        private void CreateOperations()
        {
            // Reads the same settings key that StoreSettings writes.
            var mntJson = _instrument.Settings[nameof(CldMaintenanceManager)];

            // An empty or null string gives an empty list; otherwise only CldMaintenanceOperation
            // items are kept, and Distinct keeps the first of any with the same OperationId.
            var operations = new ObservableCollection<MaintenanceOperation>(
                (string.IsNullOrEmpty(mntJson) ? new ObservableCollection<MaintenanceOperation>() : MaintenanceSerializer.Deserialize<ObservableCollection<MaintenanceOperation>>(mntJson))
                    .OfType<CldMaintenanceOperation>()
                    .Distinct(new OperationsComparer()));
            // The existing collection is refilled rather than replaced, because the tracker and
            // callers of Operations hold this instance.
            _operations.Clear();
            operations.ProcessAll(o =>
            {
                _operations.Add(o);
            });

            // Each call composes ids with the device, e.g. RInner and RInnerCnt become CLD.RInner
            // and CLD.RInnerCnt.
            CreateOperation("CLD", "RInner", "RInnerCnt");
            CreateOperation("CLD", "ROuter", "ROuterCnt");
            CreateOperation("CLD", "ROzone", "ROzoneCnt");
            CreateOperation("CLD", "RCell", "RCellCnt");
            CreateOperation("CLD", "RPump", "RPumpCnt");
        }

        private string GetOperationId(string deviceId, string paramId)
        {
            return deviceId + '.' + paramId;
        }

        private void CreateOperation(string deviceId, string limitParamId, string counterParamId)
        {
            // Если такая операция уже существует переиспользуем ее
            var operation = Operations.OfType<CldMaintenanceOperation>().FirstOrDefault(o =>
                o.LimitParamId == GetOperationId(deviceId, limitParamId) &&
                o.CounterParamId == GetOperationId(deviceId, counterParamId));
            // A restored operation is reused with its deserialized state; only when none matches
            // both ids is a new one added.
            if (operation == null)
            {
                operation = new CldMaintenanceOperation
                {
                    LimitParamId = GetOperationId(deviceId, limitParamId),
                    CounterParamId = GetOperationId(deviceId, counterParamId)
                };
                Operations.Add(operation);
            }

            // Searches snapshot copies of the parameter collection, matching device and parameter
            // id separately.
            var limitParam = _instrument.Params.ToArray()
                .FirstOrDefault(p => p.Id.DeviceId == deviceId && p.Id.ParamId == limitParamId);
            var counterParam = _instrument.Params.ToArray()
                .FirstOrDefault(p => p.Id.DeviceId == deviceId && p.Id.ParamId == counterParamId);
            operation.LimitParam = limitParam;
            operation.CounterParam = counterParam;

            // If either parameter is absent, e.g. no RPumpCnt on this instrument, the operation is
            // removed; once out of Operations it is not rebound by ParamsCollectionChanged until
            // the next CreateOperations.
            if (operation.LimitParam == null || operation.CounterParam == null)
            {
                Operations.Remove(operation);
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// Always returns the same collection instance that the tracker watches.
        /// </summary>
        public ObservableCollection<MaintenanceOperation> Operations => _operations;

        #endregion

        #region Implementation of IDisposable

        public void Dispose()
        {
            _instrument.AllParametersLoaded -= InstrumentAllParametersLoaded;
            _instrument.Params.CollectionChanged -= ParamsCollectionChanged;

            // Setting the parameters to null makes each operation unsubscribe from their
            // PropertyChanged events.
            foreach (var o in Operations.OfType<CldMaintenanceOperation>())
            {
                o.LimitParam = null;
                o.CounterParam = null;
            }
        }

        /// <summary>
        /// An added parameter with device CLD and id RCell becomes the LimitParam of the operation
        /// whose LimitParamId is CLD.RCell; only the first operation matching each role is updated.
        /// </summary>
        private void ParamsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var itm in e.NewItems.OfType<Param>())
                {
                    var param = itm;
                    var limitOperation = Operations.OfType<CldMaintenanceOperation>().ToArray().FirstOrDefault(o =>
                        o.LimitParamId == GetOperationId(param.Id.DeviceId, param.Id.ParamId));
                    if (limitOperation != null)
                    {
                        limitOperation.LimitParam = param;
                    }
                    limitOperation = Operations.OfType<CldMaintenanceOperation>().ToArray().FirstOrDefault(o =>
                        o.CounterParamId == GetOperationId(param.Id.DeviceId, param.Id.ParamId));
                    if (limitOperation != null)
                    {
                        limitOperation.CounterParam = param;
                    }
                }
            }

            // Removed parameters are cleared from the operations that referenced them, so those
            // operations report -1 until a matching parameter is added again.
            if (e.OldItems != null)
            {
                foreach (var itm in e.OldItems.OfType<Param>())
                {
                    var param = itm;
                    var limitOperation = Operations.OfType<CldMaintenanceOperation>().ToArray().FirstOrDefault(o =>
                        o.LimitParamId == GetOperationId(param.Id.DeviceId, param.Id.ParamId));
                    if (limitOperation != null)
                    {
                        limitOperation.LimitParam = null;
                    }
                    limitOperation = Operations.OfType<CldMaintenanceOperation>().ToArray().FirstOrDefault(o =>
                        o.CounterParamId == GetOperationId(param.Id.DeviceId, param.Id.ParamId));
                    if (limitOperation != null)
                    {
                        limitOperation.CounterParam = null;
                    }
                }
            }
        }

        #endregion
    }
}
