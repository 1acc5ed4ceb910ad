/*
 * Extension that copies only the segment's Count elements, starting at its Offset, into a new
 * array of exactly that length.
 */
using System;
using System.Linq;

namespace Rennodex.Panel.CommonPM3.Helpers
{
    internal static class ArraySegmentHelper
    {
        public static T[] ToArray<T>(this ArraySegment<T> arraySegment)
        {
            var array = new T[arraySegment.Count];
            Array.Copy(arraySegment.Array, arraySegment.Offset, array, 0, arraySegment.Count);
            return array;
        }
    }
}
