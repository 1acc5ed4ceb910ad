/*
 * Commands for the chromatograph: connection, configuration and method runs, per-channel start and
 * stop, shutdown, restart, cooling and ignition.
 */
namespace Rennodex.ModBusServer.Model.Panel;

public enum ChromatographCommand
{
    None,
    Connect,
    Disconnect,

    RunConfig,
    RunMethod,
    RunMethod1,
    RunMethod2,
    RunMethod3,

    Start1,
    Start2,
    Start3,
    Stop1,
    Stop2,
    Stop3,

    ShutDown,
    Restart,

    Cooling,
    Ignition
}
