/*
 * Combines the diagnostic parameters into one 32-bit error word on a shared bus selected by
 * Channel. The parameter list comes from the instrument settings and is written back whenever the
 * change tracker reports an edit. Once StartUpdate is called, a timer runs Update every second: it
 * evaluates each parameter, ORs the bits of those in error and rewrites only the bits this object
 * manages. _ownBits keeps the last bits written, so they can be cleared after a parameter or the
 * channel changes. The same settings can be saved to and loaded from XML files.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Rennodex.Panel.Analysing;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.GlobalError.Storage;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.Diagnostics
{
    public class GlobalError : NotifyPropertyChanged, IDisposable
    {
        private readonly InstrumentSettings _settings;

        private readonly IInstrument _instrument;
        private readonly Func<IScheduler> _scheduler;
        private readonly Func<bool> _needUpdate;

        private ObservableCollection<DiagnosticParam> _diagnosticParams = new ObservableCollection<DiagnosticParam>();

        public GlobalError(InstrumentSettings settings, IInstrument instrument, Func<IScheduler> scheduler, Func<bool> needUpdate = null)
        {
            _settings = settings;
            _instrument = instrument;
            _scheduler = scheduler;
            _needUpdate = needUpdate ?? (() => true);

            // A missing key gives an empty list. Text that fails to deserialize is logged and also
            // gives an empty list, so bad stored settings never stop construction.
            string serialized = settings[@"GlobalError"];
            if (serialized == null)
                DiagnosticParams = new ObservableCollection<DiagnosticParam>();
            else
            {
                try
                {
                    DiagnosticParams = Serializer.DeserializeFromString<ObservableCollection<DiagnosticParam>>(serialized);
                }
                catch (Exception exception)
                {
                    EventsLogger.Error(this, exception, "{1257F370-CBB7-4178-A768-BB89E792B33D}");
                    DiagnosticParams = new ObservableCollection<DiagnosticParam>();
                }
            }

            _tracker = new ChangeTracker(DiagnosticParams, null, null, 50);
            _tracker.Changed += ParamsChanged;
        }

        private const int UpdateInterval = 1000;

        private Timer _updateTimer;

        public void StartUpdate()
        {
            // Stopping first keeps only one timer alive across repeated calls. A due time of 0
            // runs the first check at once, on a thread-pool thread.
            StopUpdate();
            _updateTimer = new Timer(Update);
            _updateTimer.Change(0, UpdateInterval);
        }

        public void StopUpdate()
        {
            if (_updateTimer != null)
            {
                _updateTimer.Dispose();
                _updateTimer = null;
            }
        }

        private void Update(object state)
        {
            // If the gate says no, or no bus exists for the channel, the tick ends without
            // changing _ownBits or raising Updated.
            if (!_needUpdate())
                return;

            var bus = GlobalErrorsBuses.Instance.Get(Channel);
            if (bus == null)
                return;

            uint errorBits = 0;
            foreach (var param in DiagnosticParams.ToArray())
            {
                // Inactive parameters are marked not in error without calling GetIsError, so their
                // timers and current values are not updated.
                param.IsError = param.IsActive && param.GetIsError(_instrument, _scheduler());
                if (param.IsError)
                    errorBits |= (uint)param.Bit;
            }

            // The mask covers every configured bit plus the bits set on the last tick, so the bit
            // of a removed or re-assigned parameter does not stay raised; bits outside the mask
            // are kept. Example: current 1011, params 0011, _ownBits 0100 and errors 0001 give a
            // mask of 0111, then (1011 & 1000) | 0001 = 1001.
            uint clearBits = GetParamsBits() | _ownBits;
            bus.Update(GlobalErrorOwner.Self, current => (current & ~clearBits) | errorBits);

            _ownBits = errorBits;
            RaiseUpdated();
        }

        private uint GetParamsBits() =>
            DiagnosticParams.ToArray().Aggregate(
                (uint)0,
                (bits, param) => bits | (uint)param.Bit);
        
        uint _ownBits = 0;

        public void Reset()
        {
            ClearOwnBits(Channel);
        }

        /// <summary>
        /// Resets _ownBits even when no bus exists for the channel, then passes the union of
        /// configured and last-set bits to SetBits with false.
        /// </summary>
        private void ClearOwnBits(int channel)
        {
            var bus = GlobalErrorsBuses.Instance.Get(channel);
            var clearBits = GetParamsBits() | _ownBits;
            _ownBits = 0;
            bus?.SetBits(GlobalErrorOwner.Self, clearBits, false);
        }

        public ObservableCollection<DiagnosticParam> DiagnosticParams
        {
            get => _diagnosticParams;
            private set => _diagnosticParams = value;
        }
        
        public void Dispose()
        {
            _updateTimer?.Dispose();
            _tracker.Changed -= ParamsChanged;
            _tracker.Dispose();
        }
        
        private readonly ChangeTracker _tracker;

        /// <summary>
        /// Stores the whole list under the same key the constructor reads, on every tracked change.
        /// </summary>
        private void ParamsChanged(object sender, EventArgs e)
        {
            _settings[@"GlobalError"] = Serializer.SerializeToStrig(DiagnosticParams);
            RaiseSettingsChanged();
        }

        public event Action SettingsChanged;

        private void RaiseSettingsChanged() => SettingsChanged?.Invoke();

        public const string ChannelPropertyName = "Channel";

        public int Channel
        {
            get
            {
                // A missing or non-numeric setting reads as channel 0.
                return (int.TryParse(_settings[@"GlobalErrorChannel"], out int value)) ? value : 0;
            }
            set
            {
                // Этот фрагмент потребается для очистки битов ошибок в случае если в разных версиях был выбран разный канал для записи;
                int previousChannel = Channel;
                // The old channel is read before this write. After the new value is stored and
                // announced, its bits are cleared on the old channel, which also zeroes _ownBits
                // before the next tick on the new one.
                _settings[@"GlobalErrorChannel"] = value.ToString();
                RaisePropertyChanged(ChannelPropertyName);
                RaiseSettingsChanged();
                if (previousChannel != value) ClearOwnBits(previousChannel);
            }
        }

        public GlobalErrorSettingsFile ToSettingsFile() =>
            new GlobalErrorSettingsFile
            {
                Channel = Channel,
                Params = DiagnosticParams.ToList(),
            };

        public bool ApplySettingsFile(GlobalErrorSettingsFile file)
        {
            // Only channels 0 to 3 are accepted; a null or out-of-range file returns false and
            // changes nothing.
            if (file == null || file.Channel < 0 || file.Channel > 3)
                return false;

            if (Channel != file.Channel)
                Channel = file.Channel;

            var old = DiagnosticParams.ToArray();

            // Items are removed in place from the end rather than by swapping in a new collection,
            // so the collection the tracker was built on stays the one in use. Null entries in the
            // file are skipped.
            for (int i = DiagnosticParams.Count - 1; i >= 0; i--)
                DiagnosticParams.RemoveAt(i);

            if (file.Params != null)
            {
                foreach (var param in file.Params.Where(p => p != null))
                    DiagnosticParams.Add(param);
            }

            // Old parameters are disposed only after the new ones are in place;
            // InstrumentConnectionParam, for one, drops its GlobalFlagsManager subscription here.
            foreach (var param in old)
                param.Dispose();

            return true;
        }

        public bool SaveToFile(string fileName)
        {
            try
            {
                // Written as UTF-8 without a byte-order mark; any I/O or serialization error is
                // logged and reported as false.
                System.IO.File.WriteAllText(
                    fileName,
                    ToSettingsFile().Serialize(),
                    new System.Text.UTF8Encoding(false));
                return true;
            }
            catch (Exception exception)
            {
                EventsLogger.Error(this, exception, "{6F2B8D14-3A7C-4E95-B1D0-8C4E2A7F5B36}");
                return false;
            }
        }

        public bool LoadFromFile(string fileName)
        {
            GlobalErrorSettingsFile file;
            try
            {
                file = GlobalErrorSettingsFile.Deserialize(
                    System.IO.File.ReadAllText(fileName));
            }
            catch (Exception exception)
            {
                EventsLogger.Error(this, exception, "{2C7E4A93-5B1F-4D68-9E0A-3F6B8D2C1E57}");
                return false;
            }
            return ApplySettingsFile(file);
        }

        public event Action Updated;

        private void RaiseUpdated() => Updated?.Invoke();
    }
}
