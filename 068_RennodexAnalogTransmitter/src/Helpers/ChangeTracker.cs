using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Rennodex.AnalogTransmitter.Helpers
{
    /// <summary>
    /// Представляет класс для отслеживания изменений объекта.
    /// </summary>
    [Serializable]
    public class ChangeTracker : NotifyPropertyChanged
    {
        /// <summary>
        /// Property name passed to SetProperty, so PropertyChanged for the dirty flag carries this
        /// exact string.
        /// </summary>
        internal const string IsDirtyProp = "IsDirty";

        private bool _isDirty;
        private readonly Type[] _types;
        private readonly int _maxRecursion;

        /// <summary>
        /// Событие, возникающее при изменении объекта.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler Changed;

        /// <summary>
        /// Возвращает или задает значение, определяющее, подвергался ли объект изменениям.
        /// </summary>
        public bool IsDirty
        {
            get => _isDirty;
            set => SetProperty(ref _isDirty, value, IsDirtyProp);
        }
        /// <summary>
        /// Конструктор класса для отслеживания изменений объекта.
        /// </summary>
        /// <param name="obj">Объект, изменения которого будут отслеживаться.</param>
        /// <param name="types">Массив типов, которые будут учитываться при отслеживании изменений. По умолчанию используется
        /// список типов, реализующих <see cref="INotifyPropertyChanged"/>, <see cref="INotifyCollectionChanged"/>,
        /// а также их коллекции.</param>
        /// <param name="maxRecursion">Максимальный уровень рекурсии при обходе объекта.</param>
        public ChangeTracker(object obj, Type[] types = null, int maxRecursion = 50)
        {
            // Default filter: only objects that notify, or sequences of notifiers, are walked;
            // anything else stops the walk at that node.
            _types = types ?? new[] { typeof(INotifyPropertyChanged), typeof(INotifyCollectionChanged),
            typeof(IEnumerable<INotifyPropertyChanged>), typeof(IEnumerable<INotifyCollectionChanged>) };
            // Depth limit for Enumerate; it also cuts off reference cycles that the self-reference
            // checks do not catch.
            _maxRecursion = maxRecursion;

            // Subscribes the whole reachable graph once at construction; later additions are
            // picked up by the change handlers.
            Enumerate(obj, Subscribe);
        }

        /// <summary>
        /// Any property change marks the tracker dirty and subscribes whatever new value the
        /// property now holds.
        /// </summary>
        private void OnPropertyChanged(object item, PropertyChangedEventArgs e)
        {
            IsDirty = true;

            // A null property name means "all properties"; the indexer then finds nothing and the
            // sender itself is re-walked.
            var pd = TypeDescriptor.GetProperties(item)[e.PropertyName ?? string.Empty];
            // Subscribe removes before adding, so walking an already subscribed object again does
            // not double the handlers.
            Enumerate(pd?.GetValue(item) ?? item, Subscribe);
            
            Changed?.Invoke(item, e);
        }

        /// <summary>
        /// Removed items are unsubscribed and added items subscribed, so the tracker follows the
        /// collection's current contents.
        /// </summary>
        private void OnCollectionChanged(object collection, NotifyCollectionChangedEventArgs e)
        {
            IsDirty = true;

            // A Reset notification carries no OldItems, so items cleared that way keep their
            // handlers.
            if (e.OldItems != null)
                foreach (var item in e.OldItems)
                {
                    Enumerate(item, Unsubscribe);
                }
            if (e.NewItems != null)
                foreach (var item in e.NewItems)
                {
                    Enumerate(item, Subscribe);
                }
            Changed?.Invoke(collection, e);
        }
        /// <summary>
        /// Рекурсивно обходит объект и применяет указанную функцию к каждому его свойству.
        /// </summary>
        /// <param name="obj">Объект для обхода.</param>
        /// <param name="func">Функция, применяемая к каждому свойству объекта.</param>
        /// <param name="recursion">Текущий уровень рекурсии.</param>
        protected bool Enumerate(object obj, Func<object, bool> func, int recursion = 0)
        {
            if (obj == null) return false;
            // The level is raised before the check, so with the default of 50 at most 50 nested
            // levels are visited.
            if (++recursion > _maxRecursion) return false;
            if (_types.All(type => !type.IsInstanceOfType(obj))) return false;

            // The result decides whether properties are walked; an object that is neither kind of
            // notifier stops there.
            var go = func(obj);
            if (obj is IEnumerable list)
                foreach (var item in list)
                {
                    // Skips a sequence that yields itself, which would otherwise recurse until the
                    // depth limit.
                    if (item == obj) continue;
                    // The first element rejected by the type filter or by func ends the walk over
                    // the rest of that sequence.
                    if (!Enumerate(item, func, recursion)) break;
                }
            if (go)
            {
                foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(obj))
                {
                    // Only browsable properties are followed, so hidden ones are never subscribed.
                    if (!prop.IsBrowsable) continue;
                    var v = prop.GetValue(obj);
                    if(v == obj) continue;
                    Enumerate(v, func, recursion);
                }
            }
            return go;
        }

        /// <summary>
        /// Подписывает отслеживание изменений для указанного объекта.
        /// </summary>
        /// <param name="obj">Объект, для которого подписывается отслеживание изменений.</param>
        protected bool Subscribe(object obj)
        {
            if (obj == null) return false;
            var handled = false;
            if (obj is INotifyPropertyChanged notifier)
            {
                // Removing first keeps exactly one handler per object, however many times it is
                // reached.
                notifier.PropertyChanged -= OnPropertyChanged;
                notifier.PropertyChanged += OnPropertyChanged;
                handled = true;
            }

            if (!(obj is INotifyCollectionChanged ncc))
                return handled;

            ncc.CollectionChanged -= OnCollectionChanged;
            ncc.CollectionChanged += OnCollectionChanged;
            return true;
        }
        /// <summary>
        /// Отписывает отслеживание изменений для указанного объекта.
        /// </summary>
        /// <param name="obj">Объект, для которого отписывается отслеживание изменений.</param>
        protected bool Unsubscribe(object obj)
        {
            if (obj == null) return false;
            if (obj is INotifyPropertyChanged notifier)
                notifier.PropertyChanged -= OnPropertyChanged;

            if (obj is INotifyCollectionChanged ncc)
                ncc.CollectionChanged -= OnCollectionChanged;

            return true;
        }
    }
}
