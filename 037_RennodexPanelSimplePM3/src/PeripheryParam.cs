/*
 * Defines a parameter type that adds no state or behaviour to Param; each constructor passes its
 * arguments unchanged to the matching base constructor.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.CommonPM3;
using Rennodex.Panel.Periphery.Common;
using Param = Rennodex.Panel.Common.Param;

namespace Rennodex.Panel.SimplePM3
{
    public class PeripheryParam : Param
    {

        #region Construction

        /// <summary>
        /// This overload takes a ParamInfos value rather than a single ParamInfo.
        /// </summary>
        public PeripheryParam(string deviceId, int deviceNumber,
            string paramId, ParamInfos infos, IInstrument owner) :
            base(deviceId, deviceNumber, paramId, infos, owner)
        {
        }

        /// <summary>
        /// Forwards the same way, but with one ParamInfo.
        /// </summary>
        public PeripheryParam(string deviceId, int deviceNumber,
            string paramId, ParamInfo info, IInstrument owner) :
            base(deviceId, deviceNumber, paramId, info, owner)
        {
        }

        #endregion
    }
}
