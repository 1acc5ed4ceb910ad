/*
 * The serializer's helpers all share one instance of this wrapper, and each one leaves it on the
 * next unread byte.
 */
using System.Collections;
using System.Collections.Generic;

namespace Rennodex.Panel.CommonPM3
{
    /// <summary>
    /// Декоратор перечислителя, хранящий позицию и признак возможности чтения;
    /// за концом последовательности возвращает значение по умолчанию.
    /// </summary>
    /// <typeparam name="T">Тип элементов коллекции.</typeparam>
    internal class SmartEnumerator<T> : IEnumerator<T>
    {
        private readonly IEnumerator<T> _enumerator;

        public int Position { get; private set; } = -1;

        public SmartEnumerator(IEnumerator<T> enumerator)
        {
            _enumerator = enumerator;
        }

        public void Dispose() => _enumerator.Dispose();

        /// <summary>
        /// Position counts only successful moves, so it is 0 after the first MoveNext and stays on
        /// the last byte's index at the end.
        /// </summary>
        public bool MoveNext()
        {
            CanRead = _enumerator.MoveNext();
            if (CanRead)
            {
                Position++;
            }
            return CanRead;
        }

        public void Reset()
        {
            _enumerator.Reset();
            CanRead = true;
            Position = -1;
        }

        /// <summary>
        /// CanRead is false before the first MoveNext, so Current is the default value until then
        /// too.
        /// </summary>
        public T Current => CanRead ? _enumerator.Current : default(T);

        object IEnumerator.Current => Current;

        public bool CanRead { get; private set; }
    }
}
