/*
 * Keeps at most one active Aggregator, built from a profile, and forwards its Connected and
 * Disconnected events as the manager's own events. Connect does nothing while an aggregator is
 * active. Otherwise it creates the aggregator, runs AggregatorInitializer and then connects it.
 * Disconnect first disconnects, then unhooks the events, runs AggregatorFinalizer, disposes the
 * aggregator and clears it. The single instance also answers analysis-time queries for instruments
 * through AnalysisTimeHelper.
 */
using System;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using System.Linq;

namespace Rennodex.Panel.Instrument.Aggregator
{
    public class AggregatorManager : NotifyPropertyChanged
    {
        private static AggregatorManager _instance;
        
        private AggregatorManager()
        {
            // The handler returns 0 when there is no active aggregator or the instrument is not
            // among its instruments; a null Key marks no match.
            AnalysisTimeHelper.OnGetAnalysisTime += instrument =>
            {
                if (this.ActiveAggregator == null)
                    return 0;

                var ins = ActiveAggregator.Instruments.FirstOrDefault(ins => ins.Value == instrument);
                if (ins.Key == null)
                    return 0;

                // The matched entry's StartChannel indexes the engine's start channels, and that
                // channel's AnalysisTime is the answer.
                return ActiveAggregator.Engine.StartChannels[ins.Key.StartChannel].AnalysisTime;
            };
        }

        public static AggregatorManager Instance
        {
            // The instance is created on first access; the private constructor leaves this as the
            // only way to get one.
            get { return _instance ?? (_instance = new AggregatorManager()); }
        }

        public Action<Aggregator> AggregatorInitializer { get; set; }

        public Action<Aggregator> AggregatorFinalizer { get; set; }

        Aggregator _activeAggregator;

        /// <summary>
        /// Активный измерительный аггрегатор
        /// </summary>
        public Aggregator ActiveAggregator
        {
            get { return _activeAggregator; }
            private set { SetProperty(ref _activeAggregator, value); }
        }

        public void Connect(AggregatorProfile profile)
        {
            // A second Connect while one is active is ignored, so switching profiles needs
            // Disconnect first.
            if (ActiveAggregator != null)
                return;

            // CreateAggregator sets ActiveAggregator and hooks its events before Connect, so
            // events raised while connecting reach this manager.
            var aggregator = CreateAggregator(profile);
            aggregator.Connect();
        }

        public void Disconnect()
        {
            if (ActiveAggregator == null)
                return;

            // The aggregator is disconnected while its handlers are still attached, so
            // Disconnected can still be forwarded before DestroyAggregator unhooks them.
            ActiveAggregator.Disconnect();
            DestroyAggregator();
        }

        Aggregator CreateAggregator(AggregatorProfile profile)
        {
            DestroyAggregator();

            ActiveAggregator = new Aggregator(profile);
            ActiveAggregator.Connected += AggregatorConnected;
            ActiveAggregator.Disconnected += AggregatorDisconnected;

            AggregatorInitializer?.Invoke(ActiveAggregator);
            
            return ActiveAggregator;
        }

        void DestroyAggregator()
        {
            if (ActiveAggregator == null)
                return;

            ActiveAggregator.Connected -= AggregatorConnected;
            ActiveAggregator.Disconnected -= AggregatorDisconnected;

            // The finalizer runs before Dispose, so it still sees a live aggregator.
            AggregatorFinalizer?.Invoke(ActiveAggregator);

            ActiveAggregator.Dispose();

            ActiveAggregator = null;
        }

        void AggregatorDisconnected(AggregatorEngine engine)
        {
            RaiseDisconnected(engine);
        }

        void AggregatorConnected(AggregatorEngine engine)
        {
            RaiseConnected(engine);
        }

        public event Action<AggregatorEngine> Connected;

        protected virtual void RaiseConnected(AggregatorEngine engine)
        {
            // The delegate is copied to a local so that an unsubscribe between the null check and
            // the call cannot leave a null to invoke.
            var handler = Connected;
            if (handler != null) handler(engine);
        }

        public event Action<AggregatorEngine> Disconnected;

        protected virtual void RaiseDisconnected(AggregatorEngine engine)
        {
            var handler = Disconnected;
            if (handler != null) handler(engine);
        }
    }
}
