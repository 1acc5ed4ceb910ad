/*
 * A list kept in ascending CompareTo order without duplicates, used as a small ordered set. Every
 * insertion goes through Add, which skips elements already present and inserts before the first
 * larger element. The + and - operators call Add and Remove on the left operand and return that
 * same object, so they mutate it instead of building a new collection. Intersect and IsIntersect
 * compare with CompareTo, while duplicate checks use the list's Contains.
 */
using System.Collections.Generic;
using System.Text;

namespace Rennodex.NaturalGas.Calculations.RFentaNix
{
    public class Remark<T> : System.Collections.Generic.List<T> where T : System.IComparable
    {
        /// <summary>
        /// Both r + x and r = r + x change r itself.
        /// </summary>
        public static Remark<T> operator +(Remark<T> collection, T element)
        {
            collection.Add(element);
            return collection;
        }

        public static Remark<T> operator -(Remark<T> collection, T element)
        {
            collection.Remove(element);
            return collection;
        }

        public static Remark<T> operator +(Remark<T> sourceCollection, Remark<T> addCollection)
        {
            sourceCollection.Add(addCollection);
            return sourceCollection;
        }

        public static Remark<T> operator -(Remark<T> sourceCollection, Remark<T> removeCollection)
        {
            sourceCollection.Remove(removeCollection);
            return sourceCollection;
        }


        /// <summary>
        /// For example, with 1, 3 and 5 stored, adding 4 stops at 5 with position 2, giving 1, 3,
        /// 4, 5. An element that compares equal to stored items but is not Equals to them goes
        /// after them.
        /// </summary>
        public void Add(T element)
        {
            if (Contains(element))
                return;
            int position = 0;
            foreach (T existedElement in this)
            {
                if (existedElement.CompareTo(element) > 0)
                    break;
                position++;
            }
            if (position == Count)
            {
                base.Add(element);
                return;
            }
            base.Insert(position, element);
        }

        public void Add(Remark<T> collection)
        {
            foreach (T element in collection)
            {
                this.Add(element);
            }
        }

        public void Remove(Remark<T> collection)
        {
            foreach (T element in collection)
            {
                this.Remove(element);
            }
        }

        /// <summary>
        /// Absent elements are ignored, and only the first equal occurrence is removed.
        /// </summary>
        public void Remove(T element)
        {
            if (!this.Contains(element))
                return;
            base.Remove(element);
        }


        public bool IsClear
        {
            get { return Count == 0; }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            foreach (T element in this)
            {
                builder.Append(element.ToString());
                builder.Append(" ");
            }
            return builder.ToString();
        }

        public bool IsIntersect(Remark<T> collection)
        {
            return Intersect(collection).Count > 0;
        }

        public bool IsIntersect(T element)
        {
            foreach (T existedElement in this)
            {
                if (existedElement.CompareTo(element) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Matches come from the argument collection and pass through Add, so the result is sorted
        /// and free of duplicates.
        /// </summary>
        public Remark<T> Intersect(Remark<T> collection)
        {
            Remark<T> remark = new Remark<T>();
            foreach (T existedElement in this)
            {
                foreach (T element in collection)
                {
                    if (existedElement.CompareTo(element) == 0)
                        remark.Add(element);
                }
            }
            return remark;
        }
    }
}
