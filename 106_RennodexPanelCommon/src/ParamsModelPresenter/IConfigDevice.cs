/*
 * Device that can transfer its configuration.
 */
namespace Rennodex.Panel.Common.ParamsModelPresenter
{
    public interface IConfigDevice
    {
        void TransferConfig();
    }
}
