using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Strings the devices keep in the profile, by key.
/// </summary>
public interface IPeripheralStorage
{
    string this[string key] { get; set; }

    List<SerializableKeyValuePair<string, string>> Items { get; }

    /// <summary>
    /// Raised before the storage is saved, so devices can put their data in.
    /// </summary>
    event Action<IPeripheralStorage> Saving;
}
