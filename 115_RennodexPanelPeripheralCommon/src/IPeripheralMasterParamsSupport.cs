using Rennodex.Panel.Common;

namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Panel side that lets a device add parameters to the host instrument.
/// </summary>
public interface IPeripheralMasterParamsSupport
{
    T AddParam<T>(string deviceId, int number, string paramId, Func<string, int, string, ParamInfo, T> factory)
        where T : Param;

    void RemoveParam(Param param);
}
