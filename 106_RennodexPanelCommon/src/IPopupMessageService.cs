/*
 * Pops up a message with parameters and an optional uint color.
 */
namespace Rennodex.Panel.Common
{
    public interface IPopupMessageService
    {
        void ShowMessage(string message, string[] messageParams, uint color = 0xFFFF0000);
    }
}
