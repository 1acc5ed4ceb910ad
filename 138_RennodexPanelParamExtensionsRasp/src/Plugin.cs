/*
 * Publishes three parameters on the instrument: "Malina", fixed at 1, and "MalinaIp" and
 * "MalinaGateway". The getters of the last two read the live eth0 address and gateway, and their
 * setters write new values to the "Wired connection 1" profile through NewIpAddressHelper.
 */
using System.Collections;
using Rennodex.Panel.Common;
using Rennodex.Panel.Plugin.Common;
using Rennodex.Panel.ParamExtensions.Common;
using Rennodex.Panel.ParamExtensions.RaspberryPiPlugin.Helpers;

namespace Rennodex.Panel.ParamExtensions.RaspberryPiPlugin;

public class Plugin: IParamExtensionPlugin
{
    private const string Id = "Rennodex.Panel.ParamExtensions.RaspberryPiPlugin";
    private AdjustableParam _ipParam;
    private AdjustableParam _gateWayParam;
    private Param _malinaParam;

    public Plugin() {}

    string IPluginMetadata.Id => Id;
    public string Name => Id;

    public IEnumerable<Param> GetParams(IInstrument instrument)
    {
        // The fields make each parameter be added only on the first GetParams call. Later calls
        // yield the same three objects, still bound to the first instrument.
        if (_malinaParam == null)
        {
            _malinaParam = instrument.AddParam<Param>("C", 1, "Malina",
                (s, i, arg3, arg4) => new Param(s, i, arg3, arg4, instrument));
            _malinaParam.Assigned = 1;
        }

        if (_ipParam == null)
        {
            _ipParam = instrument.AddParam<AdjustableParam>("C", 1, "MalinaIp",
                (s, i, arg3, arg4) => new AdjustableParam(s, i, arg3, arg4, instrument));
            _ipParam.AssignedGetter = () => NewIpAddressHelper.GetLinuxIPAddress();
            // Non-string or empty values are ignored. The address is always written as a /24, and
            // a failed change shows only in the log because the result is discarded.
            _ipParam.AssignedSetter = value =>
            {
                try
                {
                    if (value is not string ip || string.IsNullOrEmpty(ip))
                        return;

                    NewIpAddressHelper.SetLinuxStaticIP("Wired connection 1", ip, 24); // CIDR=24
                }
                finally
                {
                    // Raised in finally, so listeners re-read the getter even when the value was
                    // ignored or rejected, and the live address is shown.
                    _ipParam.NotifyParamPropertyChanged(nameof(Param.Assigned));
                }
            };
        }

        if (_gateWayParam == null)
        {
            _gateWayParam = instrument.AddParam<AdjustableParam>("C", 1, "MalinaGateway",
                (s, i, arg3, arg4) => new AdjustableParam(s, i, arg3, arg4, instrument));
            _gateWayParam.AssignedGetter = () => NewIpAddressHelper.GetLinuxGateway();
            _gateWayParam.AssignedSetter = value =>
            {
                try
                {
                    if (value is not string gw || string.IsNullOrEmpty(gw))
                        return;

                    // When the profile is static, a gateway outside its current subnet is rejected
                    // with gatewaySubnet and nothing is written.
                    NewIpAddressHelper.SetLinuxGateway("Wired connection 1", gw);
                }
                finally
                {
                    _gateWayParam.NotifyParamPropertyChanged(nameof(Param.Assigned));
                }
            };
        }

        yield return _malinaParam;
        yield return _ipParam;
        yield return _gateWayParam;
    }
    
}
