/*
 * Base for wrappers that expose the collection held in impl as IEnumerable; derived classes must
 * set impl before enumerating.
 */
using System.Collections;
using System.Collections.Generic;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.Details
{
	public abstract class EnumerableBase<TColl, TItem> : IEnumerable<TItem>
		where TColl : IEnumerable<TItem>
	{
		protected TColl impl;

		IEnumerator<TItem> IEnumerable<TItem>.GetEnumerator()
		{
			return impl.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return impl.GetEnumerator();
		}
	}
}
