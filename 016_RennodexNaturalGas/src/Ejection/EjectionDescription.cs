using System;

namespace Rennodex.NaturalGas.Ejection
{
    /// <summary>
    /// Описание проверки на выбросы
    /// </summary>
    public class EjectionDescription
    {
        /// <summary>
        /// описание
        /// </summary>
        public string Description { get; private set; }
        /// <summary>
        /// заголовок
        /// </summary>
        public string Title { get; private set; }
        /// <summary>
        /// обозначение
        /// </summary>
        public string Token { get; private set; }
        /// <summary>
        /// расположение
        /// </summary>
        public int Layout { get; private set; }
        /// <summary>
        /// тип установочных данных
        /// </summary>
        public Type PresetType { get; set; }
        /// <summary>
        /// тип представления установочных данных
        /// </summary>
        public Type PresenterType { get; set; }

        /// <summary>
        /// The arguments are stored as given, with no checks.
        /// </summary>
        public EjectionDescription(string description, string title, string token, int layout, Type preset, Type presenter)
        {
            Description = description;
            Title = title;
            Token = token;
            Layout = layout;
            PresetType = preset;
            PresenterType = presenter;
        }
    }
}
