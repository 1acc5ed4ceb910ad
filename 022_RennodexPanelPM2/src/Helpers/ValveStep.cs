/*
 * One timed step of a valve program: Time says when it applies, and Switches holds one action per
 * valve, with four entries starting as DoNothing.
 */
namespace Rennodex.Panel.PM2.Helpers;

internal class ValveStep
{
    private ValvePositionSwitch[] _switches =
    {
        ValvePositionSwitch.DoNothing,
        ValvePositionSwitch.DoNothing,
        ValvePositionSwitch.DoNothing,
        ValvePositionSwitch.DoNothing
    };

    public ValvePositionSwitch[] Switches
    {
        get => _switches;
        set => _switches = value;
    }

    public double Time { get; set; }
}
