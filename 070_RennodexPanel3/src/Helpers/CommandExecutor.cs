/*
 * Dispatches panel commands by string id to registered handlers and provides the handlers, most of
 * which take every instrument in the aggregator's engine that implements a given interface and run
 * one action on each. Other handlers drive the aggregator's scheduler or engine directly. Handlers
 * live in two concurrent dictionaries, one for CommandProxy and one for MenuItemProxy, and
 * registering an existing id replaces its handler. Execute reads only the CommandProxy table, so a
 * command does nothing until its handler has been registered there.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.MSD;
using Rennodex.Panel3.Model.Commands;
using System.Collections.Concurrent;

namespace Rennodex.Panel3.Helpers;

static class CommandExecutor
{
    private static readonly ConcurrentDictionary<string, Action<CommandProxy, Aggregator>> _commands = new();
    /// <summary>
    /// Menu handlers are kept apart; nothing in this class reads them back.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Action<MenuItemProxy, Aggregator>> _menuCommands = new();

    /// <summary>
    /// The overload is chosen by the delegate's parameter type, so the same id can hold both a
    /// command handler and a menu handler.
    /// </summary>
    public static void RegisterCommand(string id, Action<CommandProxy, Aggregator> execute) => _commands[id] = execute;
    public static void RegisterCommand(string id, Action<MenuItemProxy, Aggregator> execute) =>
        _menuCommands[id] = execute;
    

    public static void Execute(CommandProxy command, Aggregator aggregator)
    {
        // An id with no handler does nothing, and the debug line below is still written.
        // Numbered commands are registered under their bare id.
        if (!_commands.TryGetValue(command.Id, out var executor))
            _commands.TryGetValue(command.Id.TrimEnd("0123456789".ToCharArray()), out executor);
        // If the handler throws, the exception propagates and the debug line is not written.
        executor?.Invoke(command, aggregator); 
        EventsLogger.Debug("CommandManager", $"Command: '{command.Id}' Executed");
    }

    /// <summary>
    /// Returns a snapshot array of the engine's instruments that implement T; instruments of other
    /// types are skipped, and the array is empty when none match.
    /// </summary>
    private static T[] GetAllInstruments<T>(this Aggregator aggregator)
    {
        return aggregator.Engine.Instruments.Select(i => i.Value).OfType<T>().ToArray();
    }

    internal static void CoolingExecute(CommandProxy command, Aggregator aggregator)
    {
        aggregator.GetAllInstruments<IInstrument2>().ProcessAll(i => i.Cooling());
    }

    public static void IgnitionExecute(CommandProxy command, Aggregator aggregator)
    {
        aggregator.GetAllInstruments<IInstrument2>().ProcessAll(i => i.Ignition());
    }

    public static void VacuumInterlockExecute(CommandProxy command, Aggregator aggregator)
    {
        aggregator.GetAllInstruments<IMSDInstrument>().ProcessAll(i =>
        {
            i.StartVacuumInterlock();
        });
    }

    public static void StopMsdExecute(CommandProxy command, Aggregator aggregator)
    {
        // Filters on the concrete Instrument type rather than an interface.
        aggregator.GetAllInstruments<Instrument>().ProcessAll(i =>
        {
            i.StopMsd();
        });
    }

    public static void StopPumpExecute(CommandProxy command, Aggregator aggregator)
    {
    }

    public static void RebootExecute(CommandProxy command, Aggregator aggregator)
    {
        aggregator.GetAllInstruments<IRebootSupport>().ProcessAll(i => i.Reboot());
    }

    public static void SleepExecute(CommandProxy command, Aggregator aggregator)
    {
        var appTime = command.Parameters[0].Value;
        // The parameter must be a string in TimeSpan format, e.g. "01:30:00" for one and a half
        // hours; a non-string or unparsable value ends the command without doing anything.
        if(!TimeSpan.TryParse(appTime as string, out var ts))
            return;
        
        // Only instruments that implement both IRebootSupport and IPowerSupport are put to sleep.
        aggregator.GetAllInstruments<IRebootSupport>()
            .OfType<IPowerSupport>()
            .ProcessAll(i => i.Sleep(ts));
    }

    public static void TurnOffExecute(CommandProxy command, Aggregator aggregator)
    {
        aggregator.GetAllInstruments<IPowerSupport>().ProcessAll(i => i.SwitchOff(false));
    }

    public static void StartStopScheduler(CommandProxy command, Aggregator aggregator)
    {
        // This is a toggle: any status other than stopped (0; 1 is running, 2 paused) stops the
        // scheduler, and only stopped starts it.
        if (aggregator.Scheduler.GetStatus() != 0)
            aggregator.Scheduler.Stop();
        else
            aggregator.Scheduler.Start();
    }

    public static void PauseScheduler(CommandProxy command, Aggregator aggregator)
    {
        aggregator.Scheduler.Pause();
    }

    public static void Test(CommandProxy command, Aggregator aggregator)
    {
        // Acts on the first MSD instrument only; with none, nothing runs.
        var i = aggregator.Engine.Instruments.Select(i => i.Value).OfType<IMSDInstrument>().FirstOrDefault();
        i?.RunDiagnostics();
    }

    public static void RunMode(CommandProxy command, Aggregator aggregator)
    {
        aggregator.Engine.RunMethod(0);
    }
    
    public static void RunConfig(CommandProxy command, Aggregator aggregator)
    {
        aggregator.Engine.RunConfig();
    }

}
