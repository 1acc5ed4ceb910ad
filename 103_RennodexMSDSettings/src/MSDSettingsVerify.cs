/*
 * Keeps an MSDSettings object consistent with an MSConfig and forwards change notifications to
 * optional callbacks. Assigning Settings and Config attaches handlers to both objects and to the
 * settings' segments and TSim scans. CorrectSettings runs after construction and again when the
 * session time, the direct-input type or TypeLengthAnalysis changes. Timing-related changes call
 * TimeAnalyseChanged, and sort events call BeginSort or EndSort, each only when it is set.
 * InitGuiInvoker and InitSortAction return the instance for chaining, but they run after the
 * constructor, so the corrections made during construction run directly on the calling thread.
 */
using System;
using System.ComponentModel;

namespace Rennodex.MSD.Settings
{
    public class MSDSettingsVerify
    {
        private MSDSettings _settings;
        public MSDSettingsVerify(MSDSettings settings, MSConfig config)
        {
            // Settings is assigned first. Its Subscribe ends with CorrectSettings, which returns
            // early because Config is still null, so the first correction that takes effect is the
            // explicit call below.
            Settings = settings;
            Config = config;
            CorrectSettings();
        }

        private MSConfig _config;
        private Action _beginSort;
        private Action _endSort;
        private Action _timeAnalyseChanged;

        public MSDSettingsVerify InitGuiInvoker(Action<Action> guiInvoker)
        {
            GuiInvoker = guiInvoker;
            return this;
        }

        public MSDSettingsVerify InitSortAction(Action beginSort, Action endSort)
        {
            BeginSort = beginSort;
            EndSort = endSort;
            return this;
        }

        public MSDSettings Settings
        {
            get { return _settings; }
            private set
            {
                _settings = value;
                // The Subscribe overload is chosen by static type. A null value throws, because
                // Subscribe dereferences it.
                Subscribe(value);
            }
        }

        public MSConfig Config
        {
            get { return _config; }
            private set
            {
                _config = value;
                Subscribe(value);
            }
        }

        #region Event Handlers

        private void Subscribe(MSConfig config)
        {
            config.PropertyChanged += config_PropertyChanged;
        }

        void config_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two config properties rerun the correction; a change to
            // DirectInputPresent alone does not.
            if (e.PropertyName == MSConfig.SessionTimeStr
                || e.PropertyName == MSConfig.DirectInputTypeStr)
                CorrectSettings();
        }

        private void Subscribe(MSDSettings settings)
        {
            settings.PropertyChanged += Settings_PropertyChanged;

            // The callbacks are read when the event fires, so BeginSort and EndSort supplied later
            // through InitSortAction still take effect, and an unset one is skipped by Call.
            settings.SegmentsBeginSort += sender => Call(BeginSort);
            settings.SegmentsEndSort += sender => Call(EndSort);

            var segments = settings.Segments;
            segments.CollectionChanged += segments_CollectionChanged;

            foreach (Segment segment in segments)
            {
                SubscribeSegment(segment);
            }

            var tSimScans = settings.TSim.Scans;
            tSimScans.CollectionChanged += tSimScans_CollectionChanged;

            foreach (TSimScan scan in tSimScans)
            {
                SubscribeScan(scan);
            }

            CorrectSettings();
        }

        /// <summary>
        /// Only added scans get a handler. A Reset carries no NewItems and returns at once.
        /// </summary>
        private void tSimScans_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            var newItems = e.NewItems;
            if (ReferenceEquals(newItems, null))
                return;

            foreach (var newItem in newItems)
            {
                var simScan = newItem as TSimScan;
                SubscribeScan(simScan);
            }
        }

        private void SubscribeScan(TSimScan simScan)
        {
            if (ReferenceEquals(simScan, null))
                return;

            simScan.PropertyChanged += simScan_PropertyChanged;
        }

        void simScan_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RetentionTime" || e.PropertyName == "WindowWidth")
                Call(TimeAnalyseChanged);
        }

        private void SubscribeSegment(Segment segment)
        {
            if (ReferenceEquals(segment, null))
                return;

            segment.PropertyChanged += segment_PropertyChanged;
        }

        void segment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "BeginTime")
                Call(TimeAnalyseChanged);
        }

        /// <summary>
        /// Any change to the segment list, including a removal or a move, signals
        /// TimeAnalyseChanged before the new segments are subscribed.
        /// </summary>
        void segments_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Call(TimeAnalyseChanged);

            var newItems = e.NewItems;
            if (!ReferenceEquals(newItems, null))
            {
                foreach (var newItem in newItems)
                {
                    var segment = newItem as Segment;
                    SubscribeSegment(segment);
                }
            }
        }

        /// <summary>
        /// ScanType and LengthAnalysis only signal a timing change, while TypeLengthAnalysis
        /// triggers a full correction.
        /// </summary>
        void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ScanType" || e.PropertyName == "LengthAnalysis")
                Call(TimeAnalyseChanged);

            if (e.PropertyName == "TypeLengthAnalysis")
                CorrectSettings();
        }
        #endregion

        /// <summary>
        /// SameChrom copies the session time into LengthAnalysis, MSDSet copies the direct-input
        /// time, and any other value leaves LengthAnalysis as it is. If direct input is absent but
        /// MSDSet is selected, the type is switched to SameChrom; if MSDSettings notifies for that
        /// property, Settings_PropertyChanged runs this method again and the session time is then
        /// copied.
        /// </summary>
        private void CorrectSettings()
        {
            if (ReferenceEquals(Settings, null) || ReferenceEquals(Config, null))
                return;

            switch (Settings.TypeLengthAnalysis)
            {
                case TypeLengthAnalysis.SameChrom:
                    Settings.LengthAnalysis = Config.SessionTime;
                    break;
                case TypeLengthAnalysis.MSDSet:
                    Settings.LengthAnalysis = Settings.DirectInput.DirectInputTime;
                    break;
            }

            if (!Config.DirectInputPresent && Settings.TypeLengthAnalysis == TypeLengthAnalysis.MSDSet)
                InvokeInGui(() => Settings.TypeLengthAnalysis = TypeLengthAnalysis.SameChrom);

            if (Config.DirectInputPresent)
            {
                // The direct-input type is copied into the settings only while the config reports
                // direct input as present; otherwise the settings keep their own type.
                InvokeInGui(() => Settings.DirectInput.Type = Config.DirectInputType);
            }
        }

        private void Call(Action action)
        {
            if (action == null)
                return;

            action();
        }

        protected Action BeginSort
        {
            get { return _beginSort; }
            private set { _beginSort = value; }
        }

        protected Action EndSort
        {
            get { return _endSort; }
            private set { _endSort = value; }
        }


        protected Action TimeAnalyseChanged
        {
            get { return _timeAnalyseChanged; }
            private set { _timeAnalyseChanged = value; }
        }

        private Action<Action> _guiInvoker;

        protected Action<Action> GuiInvoker
        {
            get { return _guiInvoker; }
            private set { _guiInvoker = value; }
        }

        /// <summary>
        /// Without an invoker the action runs synchronously on the current thread; with one, when
        /// it runs depends on the invoker.
        /// </summary>
        protected void InvokeInGui(Action action)
        {
            var guiInvoker = GuiInvoker;

            if (ReferenceEquals(guiInvoker, null))
                action();
            else
                guiInvoker(action);
        }
    }
}
