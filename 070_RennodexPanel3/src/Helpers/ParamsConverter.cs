/*
 * Converts parameters to proxies and copies edited proxy values back onto the matching parameters.
 */
using System.Linq;
using Rennodex.Panel.Common;
using Rennodex.Panel.ProxyModel;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel3.Helpers
{
    internal static class ParamsConverter
    {
        public static ParamProxy[] ToProxy(Param[] @params)
        {
            return @params.Select(p => p.ToParamProxy()).ToArray();
        }

        /// <summary>
        /// Entries that are not ParamProxy are ignored, and a proxy with no parameter matching its
        /// Id, DeviceId and DeviceNumber is skipped. When several parameters match, only the first
        /// receives the values.
        /// </summary>
        public static void ToParams(object[] proxy , Param[] @params)
        {
            var ps = proxy.OfType<ParamProxy>();

            ps.ProcessAll(p =>
                {
                    var param = GetParam(p, @params);
                    if (param == null) return;
                    p.CopyToParam(param);
                }
            );
        }

        private static Param GetParam(ParamProxy paramProxy, Param[] @params)
        {
            return @params.FirstOrDefault(p => p.Id.ParamId == paramProxy.Id && p.Id.DeviceId == paramProxy.DeviceId && p.Id.DeviceNumber == paramProxy.DeviceNumber);
        }
    }
}
