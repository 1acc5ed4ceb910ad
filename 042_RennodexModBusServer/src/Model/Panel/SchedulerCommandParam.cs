/*
 * Accepts a 16-bit register write that packs a scheduler command in the low byte and a start
 * channel index in the high byte. The command is run through
 * ModBusCommandExecutorProvider.CommandExecutor.
 */
using System;
using Rennodex.ModBusServer.Helpers;
using Rennodex.ModBusServer.Model.Proxy;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.ModBusServer.Model.Panel
{
    public class SchedulerCommandParam : UShortParam
    {
        public override string Description
        {
            // Lists every SchedulerCommand name, separated by commas.
            get { return string.Join(", ", Enum.GetNames(typeof(SchedulerCommand))); }
        }

        public override bool AcceptsWrite()
        {
            return true;
        }

        public override ModBusParamProxy ToProxy()
        {
            var proxy = FillProxy(new SchedulerCommandParamProxy());
            proxy.Command = Command;
            proxy.StartChannel = StartChannel;
            return proxy;
        }

        public override ModBusParam FromProxy(ModBusParamProxy proxy)
        {
            return proxy.CopyTo(this, (name, _) => name == ValuePropertyName);
        }

        public override ushort Value
        {
            get => base.Value;
            set => SetValue(value);

        }

        /// <summary>
        /// Decoded from the stored word, e.g. 0x0203 gives command value 3 and StartChannel 2.
        /// </summary>
        public SchedulerCommand Command => (SchedulerCommand)(Value & 0xff);

        public int StartChannel => Value >> 8;

        /// <summary>
        /// The raw word is stored first, so Command and StartChannel reflect the request even if it
        /// fails. Returns 0 on success, and 0x33 when no executor exists, the executor reports
        /// failure, or the command is not listed. None does nothing and returns 0.
        /// </summary>
        protected override byte SetValue(ushort value)
        {
            base.Value = value;
            var num = (byte)((value >> 8));
            var command = (SchedulerCommand)(value & 0xff);
            var commandExecutor = ModBusCommandExecutorProvider.CommandExecutor;
            if (commandExecutor == null) return 0x33;
            switch (command)
            {
                case SchedulerCommand.None:
                    return 0;
                case SchedulerCommand.Start:
                    if (!commandExecutor.StartPlan(null)) return 0x33;
                    return 0;
                case SchedulerCommand.Stop:
                    if (!commandExecutor.StopPlan()) return 0x33;
                    return 0;
                case SchedulerCommand.Pause:
                    if (!commandExecutor.PausePlan()) return 0x33;
                    return 0;
                case SchedulerCommand.RepeatCurrent:
                    // The high byte is passed on as num + 1, so a high byte of 0 becomes 1.
                    if (!commandExecutor.RepeatCurrentTask(num + 1)) return 0x33;
                    return 0;
                case SchedulerCommand.SkipCurrent:
                    if (!commandExecutor.SkipCurrentTask(num + 1)) return 0x33;
                    return 0;
                default:
                    return 0x33;
            }
        }

        public override string Name
        {
            get => ToString();
            set { } // ignore
        }

        public override string ToString()
        {
            return "Команда планировщика";
        }
    }
}
