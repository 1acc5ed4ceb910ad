/*
 * String-to-string store with a list of its keys and change notification.
 */
using System.ComponentModel;

namespace Rennodex.Panel.Common.Helpers
{
    public interface IProfileStorage : INotifyPropertyChanged
    {
        string this[string key] { get; set; }
        string[] Keys { get; }
    }
}
