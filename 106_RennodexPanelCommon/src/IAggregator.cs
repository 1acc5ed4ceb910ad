/*
 * Exposes the IAggregatorEngine that an object uses.
 */
namespace Rennodex.Panel.Common
{
    public interface IAggregator
    {
        IAggregatorEngine AggregatorEngine { get; }
    }
}
