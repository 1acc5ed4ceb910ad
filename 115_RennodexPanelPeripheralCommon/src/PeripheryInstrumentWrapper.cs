using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Parameter descriptions of a periphery device, loaded from "&lt;deviceId&gt;_ParamInfos_Rus.xml"
/// (beside the assembly or in the program folder) as the instruments load theirs; none when the
/// file is absent.
/// </summary>
public class PeripheryInstrumentWrapper
{
    private readonly ParamInfos _infos = new ParamInfos();

    public PeripheryInstrumentWrapper(string deviceId)
    {
        ParamInfoEngine.LoadParamInfos(_infos, deviceId + "_ParamInfos_Rus.xml");
    }

    public IEnumerable<ParamInfo> GetAllDeviceParams()
    {
        return _infos;
    }

    /// <summary>
    /// The parameter descriptions of the category.
    /// </summary>
    public List<ParamInfo> GetParamsByCategory(ParamCategory category)
    {
        return _infos.Where(i => i.Category.HasFlag(category)).ToList();
    }

    public ParamInfo GetParamInfoById(string paramId)
    {
        return _infos.FirstOrDefault(i => i.Id.ParamId == paramId);
    }
}
