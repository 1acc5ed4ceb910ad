/*
 * Removes the configuration, with CanRemove available as a separate check.
 */
namespace Rennodex.Panel.Common
{
    public interface IRemoveConfigSupport
    {
        void RemoveConfig();
        bool CanRemove { get; }
    }
}
