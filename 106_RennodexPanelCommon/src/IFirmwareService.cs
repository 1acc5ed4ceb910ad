/*
 * Bundles the message, file name and edit services that an upload receives.
 */
namespace Rennodex.Panel.Common
{
    public interface IFirmwareService
    {
        IPopupMessageService MessageService { get; }
        IFileNameService FileService { get; }
        IEditService EditService { get; }
    }
}
