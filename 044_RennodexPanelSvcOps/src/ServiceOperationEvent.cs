/*
 * Defines the base for service-operation steps and a registry holding one prototype of each
 * concrete step type. A step is configured through change-notifying properties and given an
 * Aggregator and a shared Cancellation through Init. Work then runs it: DoWork starts the step,
 * and Work polls IsFinished every 100 ms on the calling thread until it returns true or the
 * cancellation flag is set. IsBusy is true for that span. ServiceOperationManager finds step types
 * by reflection on first use, and CreateInstance gives a fresh instance of a step's type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using System.Linq;

namespace Rennodex.Panel.SvcOps
{
    /// <summary>
    /// One flag can be shared by several events through Init; setting it ends each waiting loop at
    /// its next 100 ms check, but does not stop a DoWork that is already running.
    /// </summary>
    internal class Cancellation
    {
        public bool IsCancelled { get; set; }
    }

    public static class ServiceOperationManager
    {
        private static readonly List<ServiceOperationEvent> _events = new List<ServiceOperationEvent>();

        /// <summary>
        /// Every concrete type deriving from ServiceOperationEvent in this assembly is created once
        /// through its parameterless constructor; a type without one makes Activator.CreateInstance
        /// throw, which fails the whole class initializer.
        /// </summary>
        static ServiceOperationManager()
        {
            // Обнаружение типов и инсталляция их в менеджер
            var events = Assembly.GetAssembly(typeof (ServiceOperationManager)).GetTypes()
                                 .Select(type => type)
                                 .Where(t => !t.IsInterface && !t.IsAbstract && typeof(ServiceOperationEvent).IsAssignableFrom(t))
                                 .Select(Activator.CreateInstance)
                                 .OfType<ServiceOperationEvent>();

            _events = events.ToList();
        }

        public static IEnumerable<ServiceOperationEvent> Events
        {
            get
            {
                return _events;
            }
        }
    }

    [Serializable]
    public abstract class ServiceOperationEvent : NotifyPropertyChanged
    {
        private Cancellation _cancellationToken;
        private bool _isActive = true;

        protected ServiceOperationEvent()
        {
        }

        public const string AggregatorPropertyName = "Aggregator";
        private const int WaitTimeout = 100;
        private Aggregator _Aggregator;
        private bool _isBusy;
        private string _comment;

        public abstract string Description { get; }

        protected abstract void DoWork();

        protected abstract bool IsFinished();

        public abstract ServiceOperationEvent CreateInstance();

        /// <summary>
        /// Must run before Work for any event whose IsFinished can return false, because the loop
        /// then reads the cancellation flag.
        /// </summary>
        internal void Init(Aggregator aggregator, Cancellation cancellationToken)
        {
            Aggregator = aggregator;
            _cancellationToken = cancellationToken;
        }

        public void Work()
        {
            IsBusy = true;
            try
            {
                DoWork();

                // The && stops at a finished event, so an event that finishes at once never reads
                // the flag.
                while (!IsFinished() && !_cancellationToken.IsCancelled)
                {
                    Thread.Sleep(WaitTimeout);
                }

            }
            finally
            {
                IsBusy = false;
            }
        }

        public Aggregator Aggregator
        {
            get
            {
                return _Aggregator;
            }

            set
            {
                SetProperty(ref _Aggregator, value, AggregatorPropertyName);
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
                SetProperty(ref _isBusy, value);
            }
        }

        public bool IsActive
        {
            get
            {
                return _isActive;
            }

            set
            {
                SetProperty(ref _isActive, value);
            }
        }

        public string Comment
        {
            get
            {
                return _comment;
            }

            set
            {
                SetProperty(ref _comment, value);
            }
        }
    }
}
