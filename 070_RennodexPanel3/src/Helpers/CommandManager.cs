/*
 * Builds the command and menu descriptors offered for an aggregator's instruments and ties each to
 * an executor action. The Get*Commands iterators pick commands from the device types present, and
 * every command, parameter and menu item is built by CommandFactory, which takes text and icons
 * from resources keyed by the id and registers the action with CommandExecutor under that id.
 * Because the getters are iterators, creation and registration happen only as results are
 * enumerated, and again on every enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using Rennodex.Panel.MSD;
using Rennodex.Panel3.Model.Commands;
using Rennodex.Panel3.Properties;
using Aggregator = Rennodex.Panel.Instrument.Aggregator;
using MSD = Rennodex.Panel.MSD;
// ReSharper disable EqualExpressionComparison

namespace Rennodex.Panel3.Helpers;

internal static class CommandManager
{
    #region Fields

    /// <summary>
    /// These constants serve as command ids and as the middle part of resource keys such as
    /// "Command_Cooling_Description", so renaming one needs matching resource entries.
    /// </summary>
    public const string CoolingId = "Cooling";
    public const string IgnitionId = "Ignition";
    public const string StopPumpId = "StopPump";
    public const string RebootId = "Reboot";
    public const string TurnOffId = "TurnOff";
    public const string StopMsdId = "StopMSD";
    public const string SleepId = "Sleep";
    public const string VacuumInterlock = "VacuumInterlock";

    public const string StartStopSchedulerId = "StartScheduler";
    public const string PauseSchedulerId = "PauseScheduler";

    public const string TestId = "Test";

    public const string RunMode = "RunMode";
    public const string RunConfig = "RunConfig";

    private static CommandProxy[] _msdCommands = new[]
    {
        new CommandProxy { Id = "StopMsd" },
    };
    private static CommandProxy[] _gcCommands = new[]
    {
        new CommandProxy(),
    };
    private static CommandProxy[] _lcCommands = new[]
    {
        new CommandProxy(),
    };

    #endregion Fields

    #region Methods

    public static IEnumerable<CommandProxy> GetStateCommands(Aggregator.Aggregator aggregator)
    {
        // Number -1 keeps the id unnumbered, so one Ignition command is produced however many GC
        // instruments exist.
        if (aggregator.Engine.Instruments
            .Any(i => i.GetDeviceType() == DeviceType.GCChromatograph))
        {
            // there is need to restart from any stage of process
            yield return CommandFactory.CreateCommand(
                IgnitionId, -1, CommandExecutor.IgnitionExecute);
        }

        // The index comes from Select after Where, so it counts only MSD instruments, including
        // those without an interlock; with MSDs [no interlock, interlock] the second yields id
        // "VacuumInterlock1".
        foreach (var pair in aggregator.Engine.Instruments.Where(i => i.GetDeviceType() == DeviceType.MSD).Select((pair, i) => new { pair, i }))
        {
            if (pair.pair.Value is MSD.Instrument msd && msd.IsVacuumInterlockPresent)
            {
                yield return CommandFactory.CreateCommand(VacuumInterlock, pair.i, CommandExecutor.VacuumInterlockExecute);
            }
        }
    }

    /// <summary>
    /// Commands come out as cooling, MSD stop, pump stop, then the three power-supply commands;
    /// each group appears once when at least one matching instrument exists.
    /// </summary>
    public static IEnumerable<CommandProxy> GetPowerCommands(Aggregator.Aggregator aggregator)
    {
        if (aggregator.Engine.Instruments
                .Any(i => i.GetDeviceType() == DeviceType.GCChromatograph))
        {
            yield return CommandFactory.CreateCommand(
                CoolingId, -1, CommandExecutor.CoolingExecute);
        }

        if (aggregator.Engine.Instruments
                .Any(i => i.GetDeviceType() == DeviceType.MSD))
        {
            // when losing power, there is not need to delay vacuum stage
            yield return CommandFactory.CreateCommand(
                StopMsdId, -1, CommandExecutor.StopMsdExecute);
        }

        if (aggregator.Engine.Instruments
            .Any(i => i.GetDeviceType() == DeviceType.VACUUM_PUMP))
        {
            // there is need to stop pump when losing power
            // it should be completed faster in any case
            yield return CommandFactory.CreateCommand(
                StopPumpId, -1, CommandExecutor.StopPumpExecute);
        }

        if (aggregator.Engine.Instruments
            .Any(i => i.Value is IPowerSupport))
        {
            // panel should reboot on next power on
            yield return CommandFactory.CreateCommand(
                RebootId, -1, CommandExecutor.RebootExecute);

            // device should go to sleep on power on
            yield return CommandFactory.CreateCommand(
                SleepId, -1, CommandExecutor.SleepExecute,
                CommandFactory.CreateCommandParameter(
                    "WakeUpTime", new TimeSpan(8, 0, 0).ToString()));

            // main event for instrument on power off
            yield return CommandFactory.CreateCommand(
                TurnOffId, -1, CommandExecutor.TurnOffExecute);
        }
    }

    /// <summary>
    /// Both scheduler commands are fixed and do not depend on the instruments present.
    /// </summary>
    public static IEnumerable<CommandProxy> GetSchedulerCommands()
    {
        yield return CommandFactory.CreateCommand(
            TestId, -1, CommandExecutor.Test);
        yield return CommandFactory.CreateCommand(
            StartStopSchedulerId, -1, CommandExecutor.StartStopScheduler);
    }

    public static IEnumerable<CommandProxy> GetModeCommands()
    {
        yield return CommandFactory.CreateCommand(
           RunMode, -1, CommandExecutor.RunMode);
    }

    public static IEnumerable<CommandProxy> GetConfigCommands()
    {
        yield return CommandFactory.CreateCommand(
            RunConfig, -1, CommandExecutor.RunConfig);
    }

    /// <summary>
    /// When the plugin manager returns null for the PluginId, the type falls back to
    /// DeviceType.DEVICE, which matches none of the checks above.
    /// </summary>
    private static DeviceType GetDeviceType(this KeyValuePair<Aggregator.InstrumentInfo, IInstrument> instrument)
    {
        return InstrumentPluginManager.Instance[instrument.Key.PluginId]?.DeviceType ?? DeviceType.DEVICE;
    }

    #endregion Methods

    #region Private Methods

    /// <summary>
    /// Decodes the raw bytes as UTF-8 into a string without checking the content.
    /// </summary>
    private static string ToIcon(this byte[] data)
    {
        return Encoding.UTF8.GetString(data);
    }

    #endregion Private Methods
}

internal static class CommandFactory
{
    public static CommandProxy CreateCommand(
        string id,
        int number,
        Action<CommandProxy, Aggregator.Aggregator> execute,
        params CommandParameterProxy[] parameters)
    {
        // The number is appended only when non-negative: ("VacuumInterlock", 1) gives Id
        // "VacuumInterlock1", while -1 keeps "Ignition". Description and icon use the bare id, so
        // numbered copies share them.
        var command = new CommandProxy
        {
            Id = number < 0 ? id : id + number.ToString(),
            Description = Resources.ResourceManager.GetString("Command_" + id + "_Description"),
            Icon = SvgHelper.GetSvg(Resources.ResourceManager, "Command_" + id + "_Icon"),
            Parameters = parameters,
        };
        // The action is registered under the bare id, not the numbered Id, so numbered copies
        // share one executor entry; each call registers again.
        CommandExecutor.RegisterCommand(id, execute);

        return command;
    }

    public static CommandParameterProxy CreateCommandParameter(string id, object value)
    {
        // ValueType holds the short runtime type name and is null when value is null.
        return new CommandParameterProxy
        {
            Id = id,
            Description = Resources.ResourceManager.GetString("CommandParameter_" + id + "_Description"),
            Value = value,
            ValueType = value?.GetType().Name,
        };
    }

    /// <summary>
    /// Unlike the other factory methods, a menu registers no action; it only carries text and icon.
    /// </summary>
    public static MenuProxy CreateMenu(string id)
    {
        return new MenuProxy
        {
            Id = id,
            Description = Resources.ResourceManager.GetString("Menu_" + id + "_Description"),
            Icon = SvgHelper.GetSvg(Resources.ResourceManager, "Menu_" + id + "_Icon"),
        };
    }

    public static MenuItemProxy CreateMenuItem(this MenuItemProxy parent,
        string id, Func<bool> getter, Action<bool> setter)
    {
        // IsChecked is read from getter once, at creation; later changes to the underlying state
        // are not reflected on this proxy.
        var menuItem = new MenuItemProxy
        {
            Id = id,
            Description = Resources.ResourceManager.GetString("MenuItem_" + id + "_Description"),
            IsCheckable = true,
            IsChecked = getter(),
        };
        parent.SubItems.Add(menuItem);
        // On execution the handler passes the IsChecked of the item it receives to setter and
        // ignores the aggregator, so the value applied is whatever that item holds at that moment.
        CommandExecutor.RegisterCommand(id,
            (MenuItemProxy item, Aggregator.Aggregator _) => setter(item.IsChecked));

        return menuItem;
    }

    public static MenuItemProxy CreateMenuItem(this MenuItemProxy parent,
        string id, Action<MenuItemProxy, Aggregator.Aggregator> execute)
    {
        // This overload gives the item an icon, leaves it non-checkable and registers the supplied
        // action directly under id.
        var menuItem = new MenuItemProxy
        {
            Id = id,
            Description = Resources.ResourceManager.GetString("MenuItem_" + id + "_Description"),
            Icon = SvgHelper.GetSvg(Resources.ResourceManager, "MenuItem_" + id + "_Icon"),
        };
        parent.SubItems.Add(menuItem);
        CommandExecutor.RegisterCommand(id, execute);

        return menuItem;
    }
}
