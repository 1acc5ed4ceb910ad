/*
 * Declares the operations that carry out instrument and scheduler commands. Each command returns a
 * bool. Plan control covers start, stop, pause, repeat and skip, and the queries return the
 * scheduler, the names of stored plans and the loaded plan.
 */
using Rennodex.Panel.Instrument.Aggregator;

namespace Rennodex.ModBusServer.Model.Panel;

public interface IModBusCommandExecutor
{
    bool Connect(string sessionId);
    bool Disconnect();

    bool Close();
    bool StartAnalysis(int channel);
    bool StopAnalysis(int channel);
    bool RunConfig();
    bool RunMethod(int channel);
    bool SetMode(string modeFile, int channel);

    bool StartPlan(string fileName);
    bool StopPlan();
    bool PausePlan();
    bool RepeatCurrentTask(int startChannel);
    bool SkipCurrentTask(int startChannel);

    bool Reboot();
    bool ShutDown();
    bool Cooling();
    bool Ignition();

    IScheduler GetScheduler();
    string[] GetStoredPlans();
    string GetLoadedPlan();
    bool RunStoredPlan(string name);
}
