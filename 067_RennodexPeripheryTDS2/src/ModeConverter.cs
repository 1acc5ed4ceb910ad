/*
 * Converts modes to and from TdsDevice.TdsModeEx: one direction builds proxies from a mode's view
 * params, the other writes proxy values back onto an existing mode's params.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.ProxyModel;
using System.Linq;

namespace Rennodex.Periphery.TDS2
{
    internal static class ModeConverter
    {
        public static TdsDevice.TdsModeEx ToModeEx(this TdsMode m)
        {
            // Only results of type ParamProxy are kept; other converted entries are dropped.
            return new TdsDevice.TdsModeEx
            {
                Id = m.Id,
                Name = m.Name,
                Params = ParamsToProxyConverter.ToProxy(m.ViewParams.ToArray()).OfType<ParamProxy>().ToArray()
            };
        }

        public static TdsMode ToMode(this TdsDevice.TdsModeEx modeEx,TdsMode mode)
        {
           
            mode.Id = modeEx.Id;
            mode.Name = modeEx.Name;
            
            foreach(var p in modeEx.Params)
            {
                // A param matches only when device id, device number and param id all agree;
                // proxies with no match are skipped.
                var target = mode.ViewParams.ToArray().FirstOrDefault(a=>a.Id.DeviceId == p.DeviceId && a.Id.DeviceNumber == p.DeviceNumber && a.Id.ParamId == p.Id);
                if (target != null)
                {
                    p.CopyToParam(target);
                }

            }
            // Called once after all copies, not per param.
            mode.UpdateParams();

            return mode;
        }
    }
}
