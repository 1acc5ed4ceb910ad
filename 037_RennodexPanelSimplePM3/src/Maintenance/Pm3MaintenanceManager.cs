/*
 * Keeps the instrument's maintenance operations, loading them from the instrument settings once
 * all parameters are loaded. Edits restart a one-shot timer that asks StoreManager to store
 * settings, and the NeedStoreSettings handler then serializes the list back. A periodic check
 * passes the current date to the time-based operations, and each start raises the start operations
 * that match its channel.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Panel;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.SimplePM3.Maintenance;
using Rennodex.Panel3.Maintenance.Helpers;
using Rennodex.Panel3.Maintenance.Operations;

namespace Rennodex.Panel.SimplePM3.Maintenance
{
    class Pm3MaintenanceManager : IDisposable
    {
        private readonly Instrument _instrument;
        private readonly ObservableCollection<MaintenanceOperation> _operations;
        private readonly Timer _checkTimer;
        private readonly ChangeTracker _tracker;
        private const string StorageKey = "{28D50E2C-2566-4058-8177-D6574BDB7A0E}_";

        public Pm3MaintenanceManager(Instrument instrument)
        {
            _instrument = instrument;
            _instrument.Started += Started;

            _instrument.AllParametersLoaded += AllParamsLoaded;

            _operations = new ObservableCollection<MaintenanceOperation>();
            _tracker = new ChangeTracker(_operations, null, null, 50);
            _tracker.Changed += OperationChanged;

            _checkTimer = PanelThreadHelper.LaunchTimer(Check, (int)TimeSpan.FromSeconds(10).TotalMilliseconds, 0);
            
            // Created with no due time, so it stays idle until OperationChanged arms it.
            _serializeTimer = new Timer(Save);


            StoreManager.NeedStoreSettings += StoreSettings;

            EventsLogger.Debug(this, "MaintenanceManager Created!");
        }
        private void AllParamsLoaded(IInstrument instrument)
        {
            try
            {
                // Clearing first makes a reload replace the list. If Settings is null, the list
                // stays empty and StoreSettings will not overwrite storage.
                _operations.Clear();
                if (_instrument.Settings == null)
                    return;
                var data = _instrument.Settings["Pm3MaintenanceManager"];

                var operations = MaintenanceSerializer.Deserialize<ObservableCollection<MaintenanceOperation>>(data);
                // When stored data is missing or empty, the list falls back to the eleven default
                // operations in this fixed order.
                if (operations == null || operations.Count == 0)
                {
                    _operations.Add(new Start1Operation());
                    _operations.Add(new Start2Operation());
                    _operations.Add(new ColumnConditioningOperation());
                    _operations.Add(new LinerCleaningOperation());
                    _operations.Add(new DetectorCleaningOperation());
                    _operations.Add(new CheckInputPressureOperation());
                    _operations.Add(new GasLinesImpermeabilityOperation());
                    _operations.Add(new LinerPackingReplacementOperation1());
                    _operations.Add(new LinerPackingReplacementOperation2());
                    _operations.Add(new FilterRegenerationOperation());
                    _operations.Add(new CheckupOperation());
                }
                else
                {
                    foreach (var maintenanceOperation in operations)
                    {
                        _operations.Add(maintenanceOperation);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, which can leave the list partly filled.
                EventsLogger.Error(this, ex, "{42D8B9BC-053F-453C-83CA-BD07A014EA89}");
            }
        }

        private void StoreSettings(object obj)
        {
            // An empty list is never written, so stored operations survive a load that failed or
            // found no settings.
            if (_operations == null || _operations.Count==0) return;
            _instrument.Settings["Pm3MaintenanceManager"] = MaintenanceSerializer.Serialize(_operations);
        }
        private readonly Timer _serializeTimer;
        private void Save(object state)
        {
            StoreManager.StoreSettings(this, true);
        }

        private void OperationChanged(object sender, EventArgs e)
        {
            // With period 0 the timer fires once, and each change pushes it back by 1000 ms. For
            // example, changes at 0, 400 and 900 ms give a single save at about 1900 ms.
            _serializeTimer.Change(1000, 0);
        }

        private void Check()
        {
            // ToArray copies the matching operations, so the loop does not walk the live
            // collection while AllParamsLoaded may be clearing or filling it.
            _operations.OfType<TimeMaintenanceOperation>().ToArray().ProcessAll(o => o.RaiseEvent(_instrument.CurrentDate));
        }

        private void Started(object instrument, InstrumentMultiStartEventArgs e)
        {
            // An operation matches when its StartChannel equals the started channel or is
            // negative. A start on channel 2 raises Start2Operation and
            // LinerPackingReplacementOperation2.
            foreach (var so in Operations.OfType<StartOperation>().Where(so => so.StartChannel == e.StartChannel|| so.StartChannel<0).ToArray())
            {
                so.RaiseEvent();
            }
        }

        public void Dispose()
        {
            _checkTimer.Dispose();
            _instrument.Started -= Started;
            StoreManager.NeedStoreSettings -= StoreSettings;
        }

        public ObservableCollection<MaintenanceOperation> Operations
        {
            get { return _operations; }
        }
    }
}
