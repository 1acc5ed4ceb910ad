/*
 * Param subtype for periphery parameters. Both constructors pass every argument unchanged to the
 * base Param, and the class adds no members.
 */
using Rennodex.Panel.Common;
namespace Rennodex.Panel.PM2;
public class PeripheryParam : Param
{
    public PeripheryParam(string deviceId, int deviceNumber, string paramId, ParamInfos infos, IInstrument owner) : base(deviceId, deviceNumber, paramId, infos, owner)
    {
    }

    public PeripheryParam(string deviceId, int deviceNumber, string paramId, ParamInfo info, IInstrument owner) : base(deviceId, deviceNumber, paramId, info, owner)
    {
    }
}
