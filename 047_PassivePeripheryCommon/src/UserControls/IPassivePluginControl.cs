/*
 * Contract for plugin controls exposing settable periphery settings and a master reference.
 */
namespace PassivePeripheryCommon.UserControls
{
    public interface IPassivePluginControl
    {
        PassivePeripherySettings Settings { get; set; }
        Rennodex.Panel.Periphery.Common.IPeripheryPluginMaster Master { get; set; }

    }
}
