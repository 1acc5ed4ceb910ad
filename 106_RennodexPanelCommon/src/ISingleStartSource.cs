/*
 * Single-start instrument that reports when it starts.
 */
using System;

namespace Rennodex.Panel.Common
{
    public interface ISingleStartSource : ISingleStartInstrument
    {
        event Action<IInstrument> Started;
    }
}
