using System;
using System.Text;

namespace Rennodex.Panel.Common.ParamsModelPresenter
{
    /// <summary>
    /// Базовый класс реализации wrapper-а данных для IBinarySerializable данных
    /// </summary>
    public abstract class Wrapper
    {
        #region Fields
        protected static readonly Encoding Encoding = Encoding.UTF8;
        #endregion
        #region Properties
        public abstract long Position { get; }
        /// <summary>
        /// Вернуться назад по потоку
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public abstract Wrapper Back(int count);
        /// <summary>
        /// Размер данных
        /// </summary>
        public abstract int Size { get; }
        /// <summary>
        /// Version of the device protocol, for packets whose layout depends on it; null when unknown.
        /// </summary>
        public string ProtocolVersion { get; protected set; }
        #endregion
        #region Methods
        /// <summary>
        /// Пропустить N байт
        /// </summary>
        /// <param name="count">Количество байт</param>
        public Wrapper Skip(int count)
        {
            // Moves forward by reading or writing one zero byte at a time; while reading, the
            // values are discarded.
            for (var i = 0; i < count; i++)
            {
                AsByte(() => 0, v => { });
            }
            return this;
        }
        /// <summary>
        /// Переместиться по позиции
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public Wrapper Seek(long position)
        {
            // Position is absolute; this turns it into the distance from the current offset.
            position -= Position;
            if (position < 0)
            {
                // Only forward movement is possible; a target behind the current position throws.
                throw new ArgumentOutOfRangeException();
            }
            return position > 0 ? Skip((int)position) : this;
        }

        /// <summary>
        /// Прочитать строку
        /// </summary>
        /// <param name="count">Количество байт</param>
        /// <param name="getter">Getter</param>
        /// <param name="setter">Setter</param>
        public abstract void AsString(int count, Func<string> getter, Action<string> setter);
        /// <summary>
        /// Прочитать массив байт
        /// </summary>
        /// <param name="count">Количество байт</param>
        /// <param name="getter">Getter</param>
        /// <param name="setter">Setter</param>
        public abstract void AsBytes(int count, Func<byte[]> getter, Action<byte[]> setter);
        /// <summary>
        /// Прочитать байт
        /// </summary>
        /// <typeparam name="T">Тип данных, приводимый к byte</typeparam>
        /// <param name="getter">Getter</param>
        /// <param name="setter">Setter</param>
        public abstract void AsByte<T>(Func<T> getter, Action<T> setter) where T : IConvertible;
        /// <summary>
        /// Прочитать UInt16
        /// </summary>
        /// <typeparam name="T">Тип данных, приводимый к UInt16</typeparam>
        /// <param name="getter">Getter</param>
        /// <param name="setter">Setter</param>
        public abstract void AsUInt16<T>(Func<T> getter, Action<T> setter) where T : IConvertible;
        /// <summary>
        /// Прочитать Int16
        /// </summary>
        /// <typeparam name="T">Тип данных, приводимый к Int16</typeparam>
        /// <param name="getter">Getter</param>
        /// <param name="setter">Setter</param>
        public abstract void AsInt16<T>(Func<T> getter, Action<T> setter) where T : IConvertible;
        /// <summary>
        /// Прочитать UInt32
        /// </summary>
        /// <typeparam name="T">Тип данных, приводимый к UInt32</typeparam>
        /// <param name="getter">Getter</param>
        /// <param name="setter">Setter</param>
        public abstract void AsUInt32<T>(Func<T> getter, Action<T> setter) where T : IConvertible;
        /// <summary>
        /// Прочитать Int32
        /// </summary>
        /// <typeparam name="T">Тип данных, приводимый к Int32</typeparam>
        /// <param name="getter">Getter</param>
        /// <param name="setter">Setter</param>
        public abstract void AsInt32<T>(Func<T> getter, Action<T> setter) where T : IConvertible;
        /// <summary>
        /// Прочитать Single
        /// </summary>
        /// <typeparam name="T">Тип данных, приводимый к Single</typeparam>
        /// <param name="getter">Getter</param>
        /// <param name="setter">Setter</param>
        public abstract void AsSingle<T>(Func<T> getter, Action<T> setter) where T : IConvertible;
        /// <summary>
        /// Прочитать Double
        /// </summary>
        /// <typeparam name="T">Тип данных, приводимый к Double</typeparam>
        /// <param name="getter">Getter</param>
        /// <param name="setter">Setter</param>
        public abstract void AsDouble<T>(Func<T> getter, Action<T> setter) where T : IConvertible;
        /// <summary>
        /// Прочитать SByte
        /// </summary>
        /// <typeparam name="T">Тип данных, приводимый к SByte</typeparam>
        /// <param name="getter">Getter</param>
        /// <param name="setter">Setter</param>
        public abstract void AsSByte<T>(Func<T> getter, Action<T> setter) where T : IConvertible;
        /// <summary>
        /// Сериализация вложенного объекта
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        public void AsComposite<T>(T value) where T : IBinarySerializable
        {
            // The nested object writes into the same stream at the current position, with no
            // length prefix.
            value.Serialize(this);
        }
        #endregion
    }
}
