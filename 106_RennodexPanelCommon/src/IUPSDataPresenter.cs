/*
 * Exposes a UPS object.
 */
namespace Rennodex.Panel.Common
{
    public interface IUPSDataPresenter
    {
        UPS UPS { get; }
    }
}
