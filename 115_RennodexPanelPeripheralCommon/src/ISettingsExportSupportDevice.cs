namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Device whose settings and methods the web panel edits.
/// </summary>
public interface ISettingsExportSupportDevice : IPeripheralDevice
{
    string GetSettings();

    void SetSettings(string settings);

    /// <summary>
    /// Data from the device's page of the web panel.
    /// </summary>
    void DataFromUI(string data);

    event Action<ISettingsExportSupportDevice, string> OnDataToUI;

    bool SetExtraneousMethod(string data);

    string GetMethodByName(string name);
}
