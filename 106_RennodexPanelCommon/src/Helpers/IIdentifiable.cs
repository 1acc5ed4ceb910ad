/*
 * Exposes an Id. The out modifier makes the interface covariant, so an IIdentifiable<string> can
 * serve as an IIdentifiable<object>.
 */
namespace Rennodex.Panel.Common.Helpers
{
    public interface IIdentifiable<out T>
    {
        T Id { get; }
    }
}
