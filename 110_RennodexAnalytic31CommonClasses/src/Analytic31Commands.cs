using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Analytic31.CommonClasses
{
    /// <summary>
    /// Содержит реестр команд Analytic31 с их идентификаторами
    /// </summary>
    public static class Analytic31Commands
    {
        /// <summary>
        /// Зарегистрированные команды
        /// </summary>
        static readonly List<IAnalytic31Command> RegisteredCommand = new List<IAnalytic31Command>();

        /// <summary>
        /// Регистрирует команду для дальнейшего получения 
        /// </summary>
        /// <param name="command">Команда</param>
        public static void RegisterCommand(IAnalytic31Command command)
        {
            // Commands without an identifier are skipped, so any number of Undefined commands can
            // exist, and GetCommand never finds one of them.
            if (command.Type == Analytic31CommandType.Undefined) return;

            // Проверяем, команда с таким идентификатором уже зарегестрирована?
            if (RegisteredCommand.Any(a => a.Type == command.Type))
            {
                // A duplicate identifier is an error, not a replacement. The first registered
                // command stays the one that GetCommand returns.
                throw new Analytic31Exception("Команда с таким идентификатором уже зарегестрирована " + command.Type);
            }

            // Регистрируем
            RegisteredCommand.Add(command);
        }

        /// <summary>
        /// Возвращает команду по типу
        /// </summary>
        /// <param name="type">Требуемый тип команды</param>
        public static IAnalytic31Command GetCommand(Analytic31CommandType type) => RegisteredCommand.FirstOrDefault(a => a.Type == type);
    }
}
