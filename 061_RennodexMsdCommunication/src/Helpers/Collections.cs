/*
 * Four independent helpers that share no state: an observable that passes values to its
 * subscribers, a pool that reuses objects, a step function looked up by time, and a smoothing
 * filter over a list of doubles. Subclasses of the observable push values through its protected
 * notify methods. Those methods loop over a copy of the subscriber list, so subscribing or
 * unsubscribing from inside a callback changes the list, not the running loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Msd.Communication.Helpers
{
    /// <summary>
    /// Hands the values on to the subscribed observers.
    /// </summary>
    public class Observable<T> : IObservable<T>
    {
        /// <summary>
        /// The list itself is the lock object for every change to it and every copy taken from it.
        /// </summary>
        private readonly List<IObserver<T>> _observers = new List<IObserver<T>>();

        public IDisposable Subscribe(IObserver<T> observer)
        {
            lock (_observers)
            {
                _observers.Add(observer);
            }
            // Remove drops only the first equal entry, so an observer subscribed twice needs both
            // handles disposed.
            return new Unsubscriber(() =>
            {
                lock (_observers)
                {
                    _observers.Remove(observer);
                }
            });
        }

        /// <summary>
        /// The copy is taken under the lock and the observers are called after it is released, so a
        /// slow or re-entrant observer never holds the lock.
        /// </summary>
        private IObserver<T>[] Observers
        {
            get
            {
                lock (_observers)
                {
                    return _observers.ToArray();
                }
            }
        }

        protected void NotifyNext(T value)
        {
            foreach (var observer in Observers)
            {
                observer.OnNext(value);
            }
        }

        protected void NotifyCompleted()
        {
            foreach (var observer in Observers)
            {
                observer.OnCompleted();
            }
        }

        private class Unsubscriber : IDisposable
        {
            private Action _action;

            public Unsubscriber(Action action)
            {
                _action = action;
            }

            public void Dispose()
            {
                _action?.Invoke();
                // Clearing the action makes a second Dispose do nothing.
                _action = null;
            }
        }
    }

    /// <summary>
    /// Objects made once and used again: PutObject resets them and keeps them for the next GetObject.
    /// </summary>
    public class ObjectPool<T>
    {
        private readonly Stack<T> _items = new Stack<T>();
        private readonly Func<T> _create;
        private readonly Action<T> _reset;

        public ObjectPool(Func<T> create, Action<T> reset)
        {
            _create = create;
            _reset = reset;
        }

        public T GetObject()
        {
            // The stack hands back the most recently returned item first and creates a new one
            // only when the stack is empty.
            return _items.Count > 0 ? _items.Pop() : _create();
        }

        public void PutObject(T item)
        {
            // The reset runs on return, so every item waiting in the stack is already reset; a
            // null reset is allowed.
            _reset?.Invoke(item);
            _items.Push(item);
        }
    }

    /// <summary>
    /// A value that changes in steps: each step's value holds from its key up to the next key; before the first
    /// key the default value holds.
    /// </summary>
    public class SteppedChange<T>
    {
        private readonly KeyValuePair<double, T>[] _steps;
        private readonly T _default;

        public SteppedChange(IEnumerable<KeyValuePair<double, T>> steps, T defaultValue)
        {
            // Sorted once here, because Time2Value relies on ascending keys to stop at the first
            // later key; with equal keys the later one in the input wins.
            _steps = steps.OrderBy(step => step.Key).ToArray();
            _default = defaultValue;
        }

        /// <summary>
        /// With steps 0→a and 5→b and default d: time -1 gives d, 0 and 4.9 give a, and 5 gives b.
        /// </summary>
        public T Time2Value(double time)
        {
            var value = _default;
            foreach (var step in _steps)
            {
                // A key equal to the time counts as reached.
                if (step.Key > time)
                {
                    break;
                }
                value = step.Value;
            }
            return value;
        }
    }

    /// <summary>
    /// Smooths values in place with a Blackman-Harris window of 2 * halfWidth + 1 points.
    /// </summary>
    public class BlackmanHarrisFilter
    {
        public void Run(List<double> values, int halfWidth)
        {
            if (halfWidth <= 0 || values.Count == 0)
            {
                return;
            }
            var width = 2 * halfWidth + 1;
            var weights = new double[width];
            for (var i = 0; i < width; i++)
            {
                // Example: halfWidth 2 gives 5 weights at x = 2πk/6 for k = 1..5. The ends of the
                // window, where the weight is near zero, are left out, and the peak is at the
                // centre, where x = π.
                var x = 2 * Math.PI * (i + 1) / (width + 1);
                weights[i] = 0.35875 - 0.48829 * Math.Cos(x) + 0.14128 * Math.Cos(2 * x) - 0.01168 * Math.Cos(3 * x);
            }
            // Reads come from this copy, so each point is smoothed from the original values and
            // not from neighbours already overwritten.
            var source = values.ToArray();
            for (var i = 0; i < source.Length; i++)
            {
                double sum = 0, weight = 0;
                for (var k = -halfWidth; k <= halfWidth; k++)
                {
                    var j = i + k;
                    // Near either end the window is cut off, and only the weights actually used
                    // are summed.
                    if (j < 0 || j >= source.Length) continue;
                    sum += source[j] * weights[k + halfWidth];
                    weight += weights[k + halfWidth];
                }
                // Dividing by the weights used keeps the result a weighted average even at the
                // ends, so a constant series stays unchanged.
                values[i] = sum / weight;
            }
        }
    }
}
