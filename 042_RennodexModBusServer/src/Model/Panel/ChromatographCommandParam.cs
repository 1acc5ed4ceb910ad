/*
 * Exposes chromatograph control as one writable ModBus register. Writing a number into Value casts
 * it to ChromatographCommand, starts a new session id and forwards the command to the executor set
 * in ModBusCommandExecutorProvider. RunCommand maps each command to one executor call and turns
 * its boolean success into a ModBus error byte through ToModBusError: 0 for success, 0x33
 * otherwise. The value is stored and Command is notified after the call, so readers see the last
 * requested command.
 */
using System;
using Rennodex.ModBusServer.Model.Proxy;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.ModBusServer.Model.Panel
{
    /// <summary>
    /// Класс-обертка команд подключения/отключения прибора
    /// <para>Для выполнения нужно реализовать интерфейс <see cref="IModBusCommandExecutor"/></para>
    /// <para>Необходимо указать <see cref="ModBusCommandExecutorProvider.CommandExecutor"/></para>
    /// </summary>
    public class ChromatographCommandParam : UShortParam
    {
        protected override byte SetValue(ushort value)
        {
            // A new braces-formatted GUID is made for every write, even a repeated command, and
            // Connect receives it.
            SessionId = Guid.NewGuid().ToString("B");
            // If the cast value is no known command, RunCommand throws before the value is stored,
            // so Value stays unchanged while SessionId has already been replaced.
            var err = RunCommand((ChromatographCommand)value);
            // Stored after execution whatever error code was returned.
            base.Value = value;
            RaisePropertyChanged(nameof(Command));
            return err;

        }

        #region Конструктор

        public ChromatographCommandParam()
        {
        }

        #endregion

        #region Открытые свойства
        public override ushort Value
        {
            get => base.Value;
            // The error byte from SetValue is dropped on this path; only direct callers of
            // SetValue receive it.
            set => SetValue(value);
        }

        public override string Name
        {
            get => ToString();
            // Assignments are ignored, so the name always comes from ToString.
            set { }
        }

        public override string Description
        {
            // Lists every ChromatographCommand name, comma separated.
            get { return string.Join(", ", Enum.GetNames(typeof(ChromatographCommand))); }
        }

        #endregion

        #region Переопределенные методы

        public override bool AcceptsWrite()
        {
            //Можно писать значение
            return true;
        }

        public override ModBusParamProxy ToProxy()
        {
            var result = this.FillProxy(new ChromatographCommandParamProxy());
            // Command is derived from Value, so the proxy carries the last requested command.
            result.Command = Command;
            return result;
        }

        public override ModBusParam FromProxy(ModBusParamProxy proxy)
        {
            return proxy.CopyTo(this);
        }

        #endregion

        #region Свойства

        private string _sessionId;

        public string SessionId
        {
            get => _sessionId;
            set => SetProperty(ref _sessionId, value, nameof(SessionId));
        }

        public ChromatographCommand Command => (ChromatographCommand)Value;

        #endregion

        #region Вспомогательные медоты

        private byte RunCommand(ChromatographCommand command)
        {
            var commandExecutor = ModBusCommandExecutorProvider.CommandExecutor;
            // Without an executor nothing runs and a dedicated error code is returned for every
            // command, None included.
            if (commandExecutor == null)
                return (byte)ErrorCode.CommandExecutorNotExists;

            switch (command)
            {
                case ChromatographCommand.None:
                    return (byte)ErrorCode.NoneError;
                case ChromatographCommand.Connect:
                    return commandExecutor.Connect(SessionId).ToModBusError();
                case ChromatographCommand.Disconnect:
                    return commandExecutor.Disconnect().ToModBusError();
                case ChromatographCommand.Start1:
                    return commandExecutor.StartAnalysis(1).ToModBusError();
                case ChromatographCommand.Start2:
                    return commandExecutor.StartAnalysis(2).ToModBusError();
                case ChromatographCommand.Start3:
                    return commandExecutor.StartAnalysis(3).ToModBusError();
                case ChromatographCommand.Stop1:
                    return commandExecutor.StopAnalysis(1).ToModBusError();
                case ChromatographCommand.Stop2:
                    return commandExecutor.StopAnalysis(2).ToModBusError();
                case ChromatographCommand.Stop3:
                    return commandExecutor.StopAnalysis(3).ToModBusError();
                case ChromatographCommand.RunConfig:
                    return commandExecutor.RunConfig().ToModBusError();
                case ChromatographCommand.RunMethod:
                    // Plain RunMethod passes 0, while RunMethod1 to RunMethod3 pass their number;
                    // the Start and Stop variants likewise pass 1 to 3.
                    return commandExecutor.RunMethod(0).ToModBusError();
                case ChromatographCommand.RunMethod1:
                    return commandExecutor.RunMethod(1).ToModBusError();
                case ChromatographCommand.RunMethod2:
                    return commandExecutor.RunMethod(2).ToModBusError();
                case ChromatographCommand.RunMethod3:
                    return commandExecutor.RunMethod(3).ToModBusError();
                case ChromatographCommand.Restart:
                    return commandExecutor.Reboot().ToModBusError();
                case ChromatographCommand.ShutDown:
                    return commandExecutor.ShutDown().ToModBusError();
                case ChromatographCommand.Cooling:
                    return commandExecutor.Cooling().ToModBusError();
                case ChromatographCommand.Ignition:
                    return commandExecutor.Ignition().ToModBusError();
                default:
                    // Reached by any written number that matches no enum member.
                    throw new ArgumentOutOfRangeException(nameof(command), command, null);
            }
        }

        #endregion

        public override string ToString()
        {
            return "Команда хроматографу";
        }
    }

    /// <summary>
    /// Расширение для <see cref="bool"/>
    /// </summary>
    static class BoolToModBusError
    {
        /// <summary>
        /// Преобразует <see cref="bool"/> в код ошибки ModBus
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static byte ToModBusError(this bool value)
        {
            // Example: Start2 succeeding gives true, so 0; a false result gives 0x33.
            return (byte)(value ? 0 : 0x33);
        }
    }
}
