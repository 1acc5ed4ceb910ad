/*
 * Gives packets one abstract base for binary field access. Each AsX call takes a getter and a
 * setter, and each subclass decides which one to use, so a single Serialize method describes the
 * field layout. Position counts the bytes handled so far. The range set in the constructor decides
 * which positions IncPosition reports as in range. Seek moves only forward, by skipping bytes.
 */
using System;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Helpers
{

    public abstract class Wrapper
    {
        /// <summary>
        /// Encoding.Default depends on the platform and on machine settings.
        /// </summary>
        protected static readonly System.Text.Encoding Encoding = System.Text.Encoding.Default;
        #region Constructors

        /// <summary>
        /// A negative position becomes 0, and a negative count leaves the upper bound at
        /// long.MaxValue. For example, position 8 and count 4 give the range 8 to 12.
        /// </summary>
        protected Wrapper(int position, int count)
        {
            _range1 = position >= 0 ? position : 0;
            _range2 = count >= 0 ? _range1 + count : long.MaxValue;
        }
        #endregion
        /// <summary>
        /// Position always advances, but the result is true only when the field starts at or after
        /// _range1 and ends at or before _range2. For example, with the range 8..12 at Position 8,
        /// count 4 returns true and leaves Position at 12, and a further count of 1 returns false.
        /// </summary>
        protected bool IncPosition(int count)
        {
            var result = _range1 <= Position;
            Position += count;
            return result && Position <= _range2;
        }
        public long Position { get; private set; }

        /// <summary>
        /// Each skipped byte goes through the subclass's AsByte with a zero getter and a setter
        /// that discards the value.
        /// </summary>
        public Wrapper Skip(int count)
        {
            for (int i = 0; i < count; i++)
            {
                AsByte<int>(() => 0, v => { });
            }
            return this;

        }
        /// <summary>
        /// The target is an absolute Position. A target behind the current Position throws, an
        /// equal target does nothing, and a target ahead skips the gap. For example, Seek(4) at
        /// Position 2 skips 2 bytes.
        /// </summary>
        public Wrapper Seek(long position)
        {
            position = position - Position;
            if (position < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            if (position <= 0)
            {
                return this;
            }
            return Skip((int)position);
        }


        private readonly long _range1;
        private readonly long _range2;

        #region Public methods
        public abstract void AsString(int count, Func<string> getter, Action<string> setter);

        public abstract void AsBytes(
            int count,
            Func<byte[]> getter,
            Action<byte[]> setter);

        public abstract void AsByte<T>(
            Func<T> getter,
            Action<T> setter)
            where T : IConvertible;

        public abstract void AsUInt16<T>(
            Func<T> getter,
            Action<T> setter)
            where T : IConvertible;

        public abstract void AsInt16<T>(
            Func<T> getter,
            Action<T> setter)
            where T : IConvertible;

        public abstract void AsUInt32<T>(
            Func<T> getter,
            Action<T> setter)
            where T : IConvertible;

        public abstract void AsInt32<T>(
           Func<T> getter,
           Action<T> setter)
           where T : IConvertible;

        public abstract void AsSingle<T>(
           Func<T> getter,
           Action<T> setter)
           where T : IConvertible;

        /// <summary>
        /// The child writes into this same wrapper, so any Seek offsets inside the child are
        /// measured on the shared Position, not from the child's own start.
        /// </summary>
        public void AsComposite<T>(T value)
              where T : IBinarySerializable
        {
            value.Serialize(this);
        }
        #endregion
    }
}
