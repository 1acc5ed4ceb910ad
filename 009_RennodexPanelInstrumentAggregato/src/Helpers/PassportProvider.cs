using Analytic4.Model;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.Instrument.Aggregator.Helpers
{
    /// <summary>
    /// Класс для сохранения и получения паспортных данных, для записи в сигналы
    /// </summary>
    public static class PassportProvider
    {
        private static Passport _passport;

        /// <summary>
        /// Регистрирует паспортные данные для записи в сигнал
        /// </summary>
        /// <param name="passport"></param>
        public static void RegistartPassport(Passport passport)
        {
            _passport = passport;
        }

        /// <summary>
        /// Получает паспортные данные
        /// </summary>
        /// <returns></returns>
        internal static Passport GetPassport()
        {
            // Never returns null; callers get a new empty Passport until one is registered.
            return _passport ?? new Passport();
        }
    }
}
