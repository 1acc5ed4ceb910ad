/*
 * Exposes SingleValue items in a collection that raises change notifications.
 */
using System.Collections.ObjectModel;

namespace Rennodex.MSD.Settings {
    public interface IListValue {
        ObservableCollection<SingleValue> Value { get; }
    }
}
