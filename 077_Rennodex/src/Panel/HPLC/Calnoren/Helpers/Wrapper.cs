/*
 * Describes a binary layout as a sequence of fields. A packet calls the abstract As* members in
 * order, each with a getter and a setter, and a subclass decides what happens to each value while
 * Position counts the bytes passed. The constructor's position and count set a window, and
 * IncPosition tells a subclass whether the field just passed lies inside it.
 */
using System;
using System.Text;

namespace Rennodex.Panel.HPLC.Calnoren.Helpers
{
    public abstract class Wrapper
    {
        protected static readonly Encoding Encoding = Encoding.Default;

        private readonly long _range1;
        private readonly long _range2;

        public long Position { get; private set; }

        public abstract void AsString(int count, Func<string> getter, Action<string> setter);

        public abstract void AsBytes(int count, Func<byte[]> getter, Action<byte[]> setter);

        public abstract void AsByte<T>(Func<T> getter, Action<T> setter) where T : IConvertible;

        public abstract void AsUInt16<T>(Func<T> getter, Action<T> setter) where T : IConvertible;

        public abstract void AsInt16<T>(Func<T> getter, Action<T> setter) where T : IConvertible;

        public abstract void AsUInt32<T>(Func<T> getter, Action<T> setter) where T : IConvertible;

        public abstract void AsInt32<T>(Func<T> getter, Action<T> setter) where T : IConvertible;

        public abstract void AsSingle<T>(Func<T> getter, Action<T> setter) where T : IConvertible;

        /// <summary>
        /// A negative position starts the window at 0, and a negative count leaves it open-ended;
        /// position 2 with count 4 gives the window 2 to 6.
        /// </summary>
        protected Wrapper(int position, int count)
        {
            _range1 = position >= 0 ? position : 0;
            _range2 = count >= 0 ? _range1 + count : long.MaxValue;
        }

        /// <summary>
        /// Position advances even for fields outside the window; in the window 2 to 6, a 4-byte
        /// field at 2 returns true and one at 4 returns false.
        /// </summary>
        protected bool IncPosition(int count)
        {
            var result = _range1 <= Position;
            Position += count;
            return result && Position <= _range2;
        }

        /// <summary>
        /// Passes count bytes through AsByte with a dummy value and a setter that does nothing.
        /// </summary>
        public Wrapper Skip(int count)
        {
            for (int i = 0; i < count; i++)
            {
                AsByte(()=>0, v=>{});
            }
            return this;
        }

        /// <summary>
        /// Moves forward only: a target behind Position throws, and a target equal to Position does
        /// nothing.
        /// </summary>
        public Wrapper Seek(long position)
        {
            position -= Position;
            if (position < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            return position > 0 ? Skip((int) position) : this;
        }

        public void AsComposite<T>(T value)
            where T : IBinarySerializable
        {
            value.Serialize(this);
        }
    }
}
