using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Analytic3Core.CheckupCalc.Helpers
{
    public static class EnumerableExtension
    {
        /// <summary>
        /// Each item is added one at a time through Add, so the collection subscribes to every
        /// item's PropertyChanged.
        /// </summary>
        public static SensitiveObservableCollection<T> ToSensitiveCollection<T>(this IEnumerable<T> source) where T : INotifyPropertyChanged
        {
            var sensitiveObservableCollection = new SensitiveObservableCollection<T>();
            foreach (var item in source)
            {
                sensitiveObservableCollection.Add(item);
            }

            return sensitiveObservableCollection;
        }
    }
    /// <summary>
    /// Raises a change of Instance whenever any contained item changes a property, so bindings to
    /// the collection refresh when item contents change.
    /// </summary>
    [Serializable]
    public class SensitiveObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        public SensitiveObservableCollection()
        {
            CollectionChanged += SensitiveObservableCollectionCollectionChanged;
        }
        /// <summary>
        /// Handles the CollectionChanged event of the SensitiveObservableCollection control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        void SensitiveObservableCollectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Added items get a handler and removed items lose theirs, so a removed item no longer
            // raises notifications. A Reset notification carries no OldItems, so handlers stay
            // attached after Clear.
            if (e.NewItems != null)
            {
                foreach (INotifyPropertyChanged item in e.NewItems)
                {
                    item.PropertyChanged += ItemPropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (INotifyPropertyChanged item in e.OldItems)
                {
                    item.PropertyChanged -= ItemPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Returns the collection itself. It is the property raised on item changes, so a binding
        /// to Instance re-reads the whole collection.
        /// </summary>
        public SensitiveObservableCollection<T> Instance { get { return this; } }

        /// <summary>
        /// Handles the PropertyChanged event of the Item control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Instance"));
        }
    }
}
