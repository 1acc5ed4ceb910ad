using System;

using Rennodex.PeripheryPlugin.Common;

namespace Rennodex.PeripheryPlugin.Common
{
    /// <summary>
    /// Тип значения параметра
    /// </summary>
    public enum ValueType
    {
        /// <summary>
        /// Неопределен
        /// </summary>
        vNone = 0,
        /// <summary>
        /// Логический
        /// </summary>
        vBool,
        /// <summary>
        /// Перечисляемый
        /// </summary>
        vEnum,
        /// <summary>
        /// Целый
        /// </summary>
        vInt,
        /// <summary>
        /// Массив
        /// </summary>
        vArray,
        /// <summary>
        /// Вещественный
        /// </summary>
        vDouble,
    }

    /// <summary>
    /// Тип команды, задающий стейдж
    /// </summary>
    [Flags]
    public enum StageType
    {
        /// <summary>
        /// Общий
        /// </summary>
        Common = 1,
        /// <summary>
        /// Подготовка
        /// </summary>
        Prepare = 2,
        /// <summary>
        /// Анализ
        /// </summary>
        Analysis = 4,
        /// <summary>
        /// Пробоотбор
        /// </summary>
        Sampling = 8,
        /// <summary>
        /// Подготовка проб
        /// </summary>
        SamplePreparation = 16
    }

    /// <summary>
    /// Типизированный параметр
    /// </summary>
    /// <typeparam name="T">Тип данных значения</typeparam>
    public interface ICadrParameter<T>:ICadrParameter
    { 
        /// <summary>
        /// Значение параметра
        /// </summary>
        T Value { get; set; }
    }

    /// <summary>
    /// Параметр
    /// </summary>
    public interface IParameter
    {
        /// <summary>
        /// Уникальный идентификатор параметра
        /// </summary>
        int Id { get; }
        /// <summary>
        /// Значение
        /// </summary>
        object ObjectValue { get; set; }
    }

    /// <summary>
    /// Параметр в кадре
    /// </summary>
    public interface ICadrParameter : IParameter
    {
        /// <summary>
        /// Размер параметра в байтах
        /// </summary>
        int Size { get; }
        /// <summary>
        /// Позиция параметра относительно начала кадра
        /// </summary>
        int Position { get; set; }

        #region Methods

        /// <summary>
        /// Positions the parameter at the given offset and reads its value from the array; Size
        /// bytes starting at position are expected to fit inside the array.
        /// </summary>
        void Init(int position, byte[] ar);
        #endregion
    }

    /// <summary>
    /// Шприц
    /// </summary>
    public interface ISyringe
    {
        /// <summary>
        /// Наименование
        /// </summary>
        string Name { get; }

        #region Params

        /// <summary>
        /// Критический объем, мкл
        /// </summary>
        double CriticalVolume { get; }
        /// <summary>
        /// Мин. скорость
        /// </summary>
        int MinSpeed { get; }
        /// <summary>
        /// Макс. скорость
        /// </summary>
        int MaxSpeed { get; }
        /// <summary>
        /// Безопасная скорость
        /// </summary>
        int SafeSpeed { get; }
        /// <summary>
        /// Идентификатор
        /// </summary>
        string Guid { get; }
        /// <summary>
        /// Отображаемое имя
        /// </summary>
        string OriginalName { get; }
        /// <summary>
        /// Объем
        /// </summary>
        double MaxVolume { get; }
        /// <summary>
        /// Длина шкалы 
        /// </summary>
        double ScaleLength { get; }
        /// <summary>
        /// Длина иглы 
        /// </summary>
        double NeedleLength { get; }
        /// <summary>
        /// Макс. заглубление в испарителе
        /// </summary>
        double? MaxEvaporatorDepth { get; }
        /// <summary>
        /// Макс. заглубление во флаконе с растворителем
        /// </summary>
        double? MaxSolventVialDepth { get; }
        /// <summary>
        /// Макс. заглубление во флаконе
        /// </summary>
        double? MaxVialDepth { get; }
        /// <summary>
        /// Шприц для воздуха
        /// </summary>
        bool IsAirSyringe { get; }
        /// <summary>
        /// Есть ли промывка наружи иглы
        /// </summary>
        bool IsUpWashingEnabled { get; }
        /// <summary>
        /// Является ли шприц пустым
        /// </summary>
        bool IsEmpty { get; }
        #endregion

        /// <summary>
        /// Рассчитать максимальную скорость при заданном объеме
        /// </summary>
        /// <param name="volume">Объем</param>
        /// <returns></returns>
        int GetMaxSpeed(double volume);
        /// <summary>
        /// Рассчитать объем для промывки иглы
        /// </summary>
        /// <param name="volume">Объем</param>
        /// <returns></returns>
        double GetSampleWashingVolume(double volume);
        /// <summary>
        /// Вернуть безопасный объем
        /// </summary>
        /// <returns></returns>
        double GetSafeVolume();
        /// <summary>
        /// Получить безопасную скорость
        /// </summary>
        /// <param name="volume">Объем</param>
        /// <param name="speed">Скорость</param>
        /// <returns></returns>
        double GetSafeSpeed(double volume, double speed);
        /// <summary>
        /// Преобразовать скорость в коды
        /// </summary>
        /// <param name="volume">Объем</param>
        /// <param name="pp3">Параметры ПП</param>
        /// <returns></returns>
        ushort SpeedTo(double volume, double pp3);
        /// <summary>
        /// Перевод объема в код
        /// </summary>
        /// <param name="volume">Объем</param>
        /// <param name="pp3">Параметры ПП</param>
        /// <returns></returns>
        short VolumeToSteps(double volume, double pp3);
    }
}
