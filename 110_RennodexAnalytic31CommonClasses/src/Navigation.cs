/*
 * Keeps a cursor over an ordered list of section names and exposes the neighbouring First, Prev,
 * Next and Last names for binding, plus a separate "on method" state keyed by MethodId. The four
 * step moves and MoveToMethod first ask UserStartMove subscribers for permission. They then either
 * leave the method state or change Current, after which Update recomputes the neighbours under a
 * lock on the list. Collection-change notifications arrive through a weak-event listener and
 * schedule Update through the AsyncRuner instead of running it inline. After Dispose, updates are
 * skipped and the listener is detached.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Rennodex.Chromatogram.Model;

namespace Rennodex.Analytic31.CommonClasses
{
    public class Navigation : IWeakEventListener, INotifyPropertyChanged, IDisposable
    {
        #region ctor and fields

        public const string MethodIdStr = "MethodId";
        public const string OnMethodStr = "OnMethod";
        public const string CurrentStr = "Current";

        /// <summary>
        /// Used by AsyncUpdate to run Update for collection changes; Dispose disposes it and sets
        /// it to null.
        /// </summary>
        private AsyncRuner _asyncRuner;

        /// <summary>
        /// The caller's list itself, not a copy. Outside edits are seen only through change
        /// notifications or the next Update, and it also serves as the lock object for Update and
        /// MoveToLastName.
        /// </summary>
        private readonly IList<string> _collection;

        private string _methodId;

        private string _current;

        private string _first;

        private string _prev;

        private string _next;

        private string _last;

        public Navigation(IList<string> items)
        {
            _asyncRuner = new AsyncRuner(Update, false, 100);
            _collection = items;

            INotifyCollectionChanged newr = items as INotifyCollectionChanged;
            if (newr != null)
            {
                // Removing before adding keeps this listener registered at most once.
                CollectionChangedEventManager.RemoveListener(newr, this);
                CollectionChangedEventManager.AddListener(newr, this);
            }
            _current = null;
            // Computes First and Last from the initial items; with Current null, Prev and Next
            // stay null.
            Update();
        }

        public Navigation()
        {
            _asyncRuner = new AsyncRuner(Update, false, 100);
            _collection = new List<string>();
            _current = null;
            Update();
        }

        #endregion

        #region UserStartMove

        public event Action<object, UserStartMoveArgs> UserStartMove;

        #endregion
        
        #region MethodId + OnMethod

        /// <summary>
        /// Gets or sets MethodId.
        /// </summary>
        public string MethodId
        {
            get { return _methodId; }
            set
            {
                // OnMethod is also notified because it is derived from _methodId; both
                // notifications are raised even when the value is unchanged.
                _methodId = value;
                OnPropertyChanged(MethodIdStr);
                OnPropertyChanged(OnMethodStr);
            }
        }

        /// <summary>
        /// Получает значение, показывающее, находится ли навигатор на методе
        /// </summary>
        public bool OnMethod
        {
            // An empty string counts as being on a method here, whereas LeaveMethod treats an
            // empty MethodId as not on a method.
            get { return !ReferenceEquals(_methodId, null); }
        }


        /// <summary>
        /// Leave to method.
        /// </summary>
        /// <param name="toLeave">Таргетный раздел после выхода от метода</param>
        /// <returns>false - переход недоступен</returns>
        public bool LeaveMethod(string toLeave)
        {
            // Locks on this instance, the same lock used by MoveToMethod, MoveToLastName and
            // MoveToNull.
            lock (this)
            {
                StaticLog.LogInfo("Navigation LeaveMethod={0}", toLeave);
                // Returning false lets callers such as MoveFirst fall through to their normal
                // move.
                if (String.IsNullOrEmpty(MethodId))
                {
                    return false;
                }
                MethodId = null;
                // With no target, the section that was current stays current, and First is used
                // only when there is none; for example, leaving with null while Current is "B"
                // returns to "B".
                if (String.IsNullOrEmpty(toLeave))
                {
                    if (_current == null)
                    {
                        _current = _first;
                    }
                }
                else
                {
                    _current = toLeave;
                }
                // Raised even when _current did not change, because the field is assigned directly
                // rather than through Current.
                OnPropertyChanged(CurrentStr);
                Update(null);
                return true;
            }
        }

        public void MoveToMethod(string methodId)
        {
            StaticLog.LogInfo("Navigation MoveToMethod={0}", methodId);
            // Permission is asked before the lock is taken, so handlers run outside it.
            if (!UserCanMove()) return;
            lock (this)
            {
                // Only MethodId changes here; Current and its neighbours are kept, so leaving the
                // method can return to the same section.
                MethodId = methodId;
            }
        }
        #endregion

        #region Current

        /// <summary>
        /// Gets or sets Current.
        /// </summary>
        public string Current
        {
            get { return _current; }
            set
            {
                if (value == _current) return;
                _current = value;
                OnPropertyChanged(CurrentStr);
            }
        }

        #endregion

        #region First

        /// <summary>
        /// Gets or sets Первый..
        /// </summary>
        public string First
        {
            get { return _first; }
            set
            {
                if (value == _first) return;
                _first = value;
                OnPropertyChanged("First");
            }
        }

        #endregion

        #region Prev

        /// <summary>
        /// Gets or sets Предыдущий..
        /// </summary>
        public string Prev
        {
            get { return _prev; }
            set
            {
                if (value == _prev) return;
                _prev = value;
                OnPropertyChanged("Prev");
            }
        }

        #endregion

        #region Next

        /// <summary>
        /// Gets or sets Следующий..
        /// </summary>
        public string Next
        {
            get { return _next; }
            set
            {
                if (value == _next) return;
                _next = value;
                OnPropertyChanged("Next");
            }
        }
        #endregion

        #region Last

        /// <summary>
        /// Gets or sets Последний..
        /// </summary>
        public string Last
        {
            get { return _last; }
            set
            {
                if (value == _last) return;
                _last = value;
                OnPropertyChanged("Last");
            }
        }

        #endregion

        private bool UserCanMove()
        {
            var eh = UserStartMove;
            if (eh == null)return true;
            var ea = new UserStartMoveArgs();
            eh(this, ea);
            return ea.CanMove;
        }

        #region MoveFirst

        /// <summary>
        /// Определяет, возможен ли переход на первый раздел
        /// </summary>
        public bool CanMoveFirst()
        {
            // False when the cursor is already on First or when the list is empty.
            return _current != _first && !ReferenceEquals(_first, null);
        }

        /// <summary>
        /// Выполняет переход на первый раздел навигатора
        /// </summary>
        public void MoveFirst()
        {
            if (!UserCanMove())return;
            // While on a method, this only leaves the method into First and returns; otherwise the
            // normal move follows.
            if (LeaveMethod(_first))return;

            StaticLog.LogCommand("Navigation First = '{0}'", _first);

            Current = _first;
            Update();
        }

        #endregion

        #region MovePrev

        /// <summary>
        /// Определяет, возможен ли переход на предыдущий раздел
        /// </summary>
        public bool CanMovePrev()
        {
            // True while on a method even with no previous section, because MovePrev then only
            // leaves the method.
            return !ReferenceEquals(_prev, null) || OnMethod;
        }

        /// <summary>
        /// Выполняет переход на предыдущий раздел навигатора
        /// </summary>
        public void MovePrev()
        {
            if (!UserCanMove())return;
            // Leaving with a null target returns to the section that was current before the
            // method, instead of stepping back.
            if (LeaveMethod(null))return;

            StaticLog.LogCommand("Navigation Prev = '{0}'", _prev);

            Current = _prev;
            Update();
        }
        #endregion

        #region MoveNext

        /// <summary>
        /// Определяет, возможен ли переход на следующий раздел
        /// </summary>
        public bool CanMoveNext()
        {
            return !ReferenceEquals(_next, null) || OnMethod;
        }

        /// <summary>
        /// Выполняет переход на следующий раздел навигатора
        /// </summary>
        public void MoveNext()
        {
            if (!UserCanMove())return;
            if (LeaveMethod(null))return;

            StaticLog.LogCommand("Navigation Next = '{0}'", _next);

            Current = _next;
            Update();
        }
        #endregion

        #region MoveLast

        /// <summary>
        /// Определяет, возможен ли переход на последний раздел
        /// </summary>
        public bool CanMoveLast()
        {
            return _current != _last && !ReferenceEquals(_last, null);
        }

        /// <summary>
        /// Выполняет переход на последний раздел навигатора
        /// </summary>
        public void MoveLast()
        {
            if (!UserCanMove())return;
            if (LeaveMethod(_last))return;

            StaticLog.LogCommand("Navigation Last = '{0}'", _last);
            
            Current = _last;
            Update();
        }
        #endregion

        #region MoveToLastName

        /// <summary>
        /// Выполняет переход на новый раздел навигатора.
        /// The new name is added at the end. 
        /// </summary>
        public void MoveToLastName(string name)
        {
            lock (this)
            {
                StaticLog.LogInfo("Navigation MoveToLastName={0}", name);

                // Selecting the current name again only leaves an active method; otherwise
                // LeaveMethod returns false and nothing changes.
                if (Current == name)
                {
                    LeaveMethod(name);
                    return;
                }
                // Unlike the step moves, this skips UserCanMove and clears the method state
                // directly.
                MethodId = null;
                Current = name;
                // A read-only list gets no new entry; if the name is absent, Update then finds no
                // neighbours for it.
                if (!_collection.IsReadOnly)
                    lock (_collection)
                    {
                        if (!_collection.Contains(name)) _collection.Add(name);
                    }
                // The Update call below resets Last to the final element of the list, so this
                // value survives only when the name is that element.
                Last = name;
                Update();
            }
        }

        #endregion

        #region WeakEventListener
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Any collection change schedules an update rather than updating inline; true reports
            // that the event was handled.
            AsyncUpdate();
            return true;
        }
        #endregion

        #region Update

        private void AsyncUpdate()
        {
            if (_isDisposed)return;

            _asyncRuner.AsyncExecute(true);
        }

        private void Update()
        {
            Update(null);
        }

        private void Update(object value)
        {
            if (_isDisposed)return;

            lock (_collection)
            {
                StaticLog.LogInfo("Navigation Update");

                int index;
                bool found;
                if (ReferenceEquals(_current, null))
                {
                    Prev = null;
                    Next = null;
                }
                else
                {
                    // Example: with the list [A, B, C], Current B gives Prev A and Next C, and
                    // Current A gives Prev null and Next B; a name not in the list gives null for
                    // both.
                    index = _collection.IndexOf(_current);
                    found = index >= 0;
                    if (found)
                    {
                        Prev = index > 0 ? _collection[index - 1] : null;
                        Next = index < _collection.Count - 1 ? _collection[index + 1] : null;
                    }
                    else
                    {
                        Prev = null;
                        Next = null;
                    }
                }
                // Both are null for an empty list.
                First = _collection.FirstOrDefault();
                Last = _collection.LastOrDefault();
            }
            // Raised after the collection lock is released.
            OnUpdated();
        }

        public event EventHandler Updated;

        private void OnUpdated()
        {
            var eh = Updated;
            if (eh != null)eh(this, new EventArgs());
        }

        #endregion

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        [Localizable(false)]
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler eh = PropertyChanged;
            if (eh != null)eh(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Dispose
        private bool _isDisposed;

        /// <summary>
        /// Освобождает ресурсы
        /// </summary>
        public void Dispose()
        {
            StaticLog.LogInfo("Navigation Dispose");
            // The flag is set first, so any later AsyncUpdate or Update returns early and
            // AsyncUpdate never reaches the cleared runner.
            _isDisposed = true;
            INotifyCollectionChanged cc = _collection as INotifyCollectionChanged;
            if (!ReferenceEquals(cc, null))
                CollectionChangedEventManager.RemoveListener(cc, this);
            _asyncRuner.Dispose();
            _asyncRuner = null;
        }
        #endregion

        /// <summary>
        /// Clears the cursor but leaves MethodId, First and Last untouched, and raises no Updated
        /// event.
        /// </summary>
        public void MoveToNull()
        {
            lock (this)
            {
                Current = null;
                Prev = null;
                Next = null;
            }
        }
    }
}
