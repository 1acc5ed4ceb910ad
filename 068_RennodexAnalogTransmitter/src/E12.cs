/*
 * Wraps the MXIO_CS E1K_* calls for one module connection behind per-channel methods for discrete
 * outputs, power-on values, discrete inputs, and analog ranges, activity and raw values. Every
 * library call runs inside the _sync lock, so concurrent callers don't interleave on
 * ConnectionHandle, and each stores the library's status code in LastResult. Most methods return a
 * neutral value when IsConnected is false; the raw analog read and write methods skip that check.
 * The discrete methods catch and log exceptions, while the analog ones let them reach the caller.
 * Channel counts come from getters injected by the owner.
 */
using System;
using MOXA_CSharp_MXIO;
using Rennodex.Converter.Logger;
using Rennodex.AnalogTransmitter.Connection;

namespace Rennodex.AnalogTransmitter
{
    //Класс описывает устройство E1212-T-IP
    public class E12 : MxioConnection
    {
        /// <summary>
        /// Функция для получения количества входов.
        /// </summary>
        private readonly Func<byte> _diCountGetter = () => 0;

        /// <summary>
        /// Функция для получения количества выходов.
        /// </summary>
        private readonly Func<byte> _doCountGetter = () => 0;

        /// <summary>
        /// Функция для получения количества аналоговых входов.
        /// </summary>
        private readonly Func<byte> _aiCountGetter = () => 0;

        /// <summary>
        /// Функция для получения количества аналоговых выходов.
        /// </summary>
        private readonly Func<byte> _aoCountGetter = () => 0;

        /// <summary>
        /// Буферный объект для синхронизации потоков.
        /// </summary>
        private readonly object _sync = new object();

        /// <summary>
        /// Конструктор. Инициализирует класс E12 с указанными функциями-геттерами для количества входов и выходов.
        /// </summary>
        /// <param name="diCountGetter">Функция для получения количества входов.</param>
        /// <param name="doCoungGetter">Функция для получения количества выходов.</param>
        /// <param name="aiCountGetter">Функция для получения количества аналоговых входов.</param>
        /// <param name="aoCountGetter">Функция для получения количества аналоговых выходов.</param>
        protected internal E12(Func<byte> diCountGetter, Func<byte> doCoungGetter, Func<byte> aiCountGetter, Func<byte> aoCountGetter)
        {
            // A null getter keeps the default, which reports 0 channels; DigitalDevice passes null
            // for both analog getters.
            _diCountGetter = diCountGetter ?? _diCountGetter;
            _doCountGetter = doCoungGetter ?? _doCountGetter;
            _aiCountGetter = aiCountGetter ?? _aiCountGetter;
            _aoCountGetter = aoCountGetter ?? _aoCountGetter;
        }

        /// <summary>
        /// Установка значения дискретного выхода.
        /// </summary>
        /// <param name="channelIndex">Индекс канала.</param>
        /// <param name="isOn">Значение для установки.</param>
        public void SetDigitalChannelState(int channelIndex, bool isOn)
        {
            if (!IsConnected)
            {
                return;
            }

            lock (_sync)
            {
                try
                {
                    // Writes one channel starting at channelIndex, cast to byte, with value 1 or
                    // 0. A failure shows only in LastResult, because the caller gets no result
                    // back.
                    LastResult = MXIO_CS.E1K_DO_Writes(ConnectionHandle, (byte)channelIndex, 1, isOn ? 1u : 0u);
                }
                catch (Exception e)
                {
                    EventsLogger.Error(this, e);
                }
            }
        }

        /// <summary>
        /// Установка значения питания на выходе дискретного канала.
        /// </summary>
        /// <param name="channelIndex">Индекс канала.</param>
        /// <param name="isOn">Значение для установки.</param>
        public void SetDigitalChannelPowerOnValue(int channelIndex, bool isOn)
        {
            if (!IsConnected)
            {
                return;
            }

            lock (_sync)
            {
                try
                {
                    // Same single-channel, 1-or-0 shape as the output write, but it targets the
                    // power-on values call.
                    LastResult = MXIO_CS.E1K_DO_SetPowerOnValues(ConnectionHandle, (byte)channelIndex, 1, isOn ? 1u : 0u);
                }
                catch (Exception e)
                {
                    EventsLogger.Error(this, e);
                }
            }
        }

        /// <summary>
        /// Получение значения питания на выходе дискретного канала.
        /// </summary>
        /// <param name="channelIndex">Индекс канала.</param>
        /// <param name="value">Полученное значение.</param>
        /// <returns>True, если значение получено успешно, иначе False.</returns>
        public bool TryGetDigitalChannelPowerOnValue(int channelIndex, out bool value)
        {
            // value stays false on every failure path: not connected, nonzero LastResult or an
            // exception.
            value = false;
            if (!IsConnected)
            {
                return false;
            }

            lock (_sync)
            {
                try
                {
                    var values = new uint[1];
                    LastResult = MXIO_CS.E1K_DO_GetPowerOnValues(ConnectionHandle, (byte)channelIndex, 1, values);
                    if (LastResult != 0)
                    {
                        return false;
                    }

                    // Any nonzero word counts as on.
                    value = values[0] != 0;
                    return true;
                }
                catch (Exception e)
                {
                    EventsLogger.Error(this, e);
                    return false;
                }
            }
        }

        /// <summary>
        /// Получение состояния выхода дискретного канала.
        /// </summary>
        /// <param name="channelIndex">Индекс канала.</param>
        /// <param name="value">Полученное состояние.</param>
        /// <returns>True, если состояние получено успешно, иначе False.</returns>
        public bool TryGetDigitalChannelOutState(int channelIndex, out bool value)
        {
            value = false;
            if (!IsConnected)
            {
                return false;
            }

            lock (_sync)
            {
                try
                {
                    var values = new uint[1];
                    // Reads the live output state; DigitalDeviceChannel.Refresh uses it to update
                    // DigOut without writing to the module.
                    LastResult = MXIO_CS.E1K_DO_Reads(ConnectionHandle, (byte)channelIndex, 1, values);
                    if (LastResult != 0)
                    {
                        return false;
                    }

                    value = values[0] != 0;
                    return true;
                }
                catch (Exception e)
                {
                    EventsLogger.Error(this, e);
                    return false;
                }
            }
        }

        /// <summary>
        /// Получение состояния входа дискретного канала.
        /// </summary>
        /// <param name="channelIndex">Индекс канала.</param>
        /// <returns>Состояние входа.</returns>
        public bool GetDigitalChannelInputState(int channelIndex)
        {
            if (!IsConnected)
            {
                return false;
            }

            lock (_sync)
            {
                try
                {
                    var values = new uint[1];
                    // LastResult isn't checked here. The return value is whatever values[0] holds
                    // after the call, and the buffer starts at 0.
                    LastResult = MXIO_CS.E1K_DI_Reads(ConnectionHandle, (byte)channelIndex, 1, values);
                    return values[0] != 0;
                }
                catch (Exception e)
                {
                    EventsLogger.Error(this, e);
                    return false;
                }
            }
        }

        /// <summary>
        /// Получение состояния входов.
        /// </summary>
        /// <returns>Список с состояниями входов.</returns>
        public bool[] GetDigitalInputSatus()
        {
            // The count comes from the owner's getter before the connection check, and it sizes
            // both buffers.
            var channelCount = _diCountGetter.Invoke();
            var values = new uint[channelCount];
            var statuses = new bool[channelCount];

            if (!IsConnected)
            {
                // null, not an empty array, signals no connection, a nonzero result or an
                // exception; DigitalDevice skips the update when it gets null.
                return null;
            }

            lock (_sync)
            {
                try
                {
                    LastResult = MXIO_CS.E1K_DI_Reads(ConnectionHandle, 0, channelCount, values);
                    if (LastResult != 0)
                    {
                        return null;
                    }

                    // Only the first word is used, as a bit mask in which bit i is input i. For
                    // example, value 5 with 4 inputs gives true, false, true, false.
                    var value = values[0];
                    for (var i = 0; i < channelCount; i++)
                    {
                        // k is 2 to the power i, the mask for bit i.
                        int k = (int)Math.Pow(2, i);
                        statuses[i] = (value & k) == k;
                    }
                }
                catch (Exception e)
                {
                    EventsLogger.Error(this, e);
                    return null;
                }

                return statuses;
            }
        }

        /// <summary>
        /// Получение диапазона аналогового выхода.
        /// </summary>
        /// <param name="channelIndex">Индекс канала.</param>
        /// <returns>Диапазон аналогового выхода.</returns>
        public int GetAnalogChannelOutRange(int channelIndex)
        {
            if (!IsConnected)
            {
                return 0;
            }

            lock (_sync)
            {
                var values = new ushort[1];
                LastResult = MXIO_CS.E1K_AO_GetRanges(ConnectionHandle, (byte)channelIndex, 1, values);
                // LastResult isn't checked, so the range code is returned as read; exceptions are
                // not caught here.
                return values[0];
            }
        }

        /// <summary>
        /// Получение диапазона аналогового входа.
        /// </summary>
        /// <param name="channelIndex">Индекс канала.</param>
        /// <returns>Диапазон аналогового входа.</returns>
        public int GetAnalogChannelInputRange(int channelIndex)
        {
            if (!IsConnected)
            {
                return 0;
            }

            lock (_sync)
            {
                var channelRange = new ushort[1];
                LastResult = MXIO_CS.E1K_AI_GetRanges(ConnectionHandle, (byte)channelIndex, 1, channelRange);
                // Unlike the output version, a nonzero LastResult maps to 0 here.
                return LastResult != 0 ? 0 : channelRange[0];
            }
        }

        /// <summary>
        /// Установка диапазона аналогового выхода.
        /// </summary>
        /// <param name="channelIndex">Индекс канала.</param>
        /// <param name="range">Диапазон для установки.</param>
        public void SetAnalogChannelOutRange(int channelIndex, int range)
        {
            if (!IsConnected)
            {
                return;
            }

            lock (_sync)
            {
                // range is truncated to ushort before it is written.
                LastResult = MXIO_CS.E1K_AO_SetRanges(ConnectionHandle, (byte)channelIndex, 1, new[] { (ushort)range });
            }
        }

        public bool GetAnalogChannelOutIsActive(int channelIndex)
        {
            if (!IsConnected)
            {
                return false;
            }

            var channelsStatuses = new ushort[1];
            lock (_sync)
            {
                LastResult = MXIO_CS.E1K_AO_GetChannelStatuses(ConnectionHandle, (byte)channelIndex, 1, channelsStatuses);
                // Any status above 0 counts as active.
                return channelsStatuses[0] > 0;
            }
        }

        public bool GetAnalogChannelInputIsActive(int channelIndex)
        {
            if (!IsConnected)
            {
                return false;
            }

            var channelsStatuses = new ushort[1];
            lock (_sync)
            {
                LastResult = MXIO_CS.E1K_AI_GetChannelStatuses(ConnectionHandle, (byte)channelIndex, 1, channelsStatuses);
                return channelsStatuses[0] > 0;
            }
        }

        public void SetAnalogChannelOutIsActive(int channelIndex, bool isActive)
        {
            if (!IsConnected)
            {
                return;
            }

            // Logged before the lock, so the entry appears even when the write that follows fails.
            EventsLogger.Info(this, $"Set Channel-{channelIndex} Activity-{isActive}");
            lock (_sync)
            {
                LastResult = MXIO_CS.E1K_AO_SetChannelStatuses(ConnectionHandle, (byte)channelIndex, 1, new[] { (ushort)(isActive ? 1 : 0) });
            }
        }

        public void SetAnalogChannelInputIsActive(int channelIndex, bool isActive)
        {
            if (!IsConnected)
            {
                return;
            }

            EventsLogger.Info(this, $"Set Channel-{channelIndex} Activity-{isActive}");
            lock (_sync)
            {
                LastResult = MXIO_CS.E1K_AI_SetChannelStatuses(ConnectionHandle, (byte)channelIndex, 1, new[] { (ushort)(isActive ? 1 : 0) });
            }
        }

        public void SetAnalogOutValue(int channelIndex, ushort value)
        {
            lock (_sync)
            {
                // There is no IsConnected check and no catch, so disconnection and library
                // exceptions reach the caller.
                LastResult = MXIO_CS.E1K_AO_WriteRaws(ConnectionHandle, (byte)channelIndex, 1, new[] { value });
            }
        }

        public ushort GetAnalogOutValue(int channelIndex)
        {
            var values = new ushort[1];
            lock (_sync)
            {
                LastResult = MXIO_CS.E1K_AO_ReadRaws(ConnectionHandle, (byte)channelIndex, 1, values);
            }
            // values is a local array, so it is read after the lock is released; LastResult isn't
            // checked.
            return values[0];
        }

        public double GetAnalogInputValue(int channelIndex)
        {
            var values = new double[1];
            lock (_sync)
            {
                LastResult = MXIO_CS.E1K_AI_Reads(ConnectionHandle, (byte)channelIndex, 1, values);
            }
            // Returns the double in values[0] without checking LastResult.
            return values[0];
        }

        #region Overrides of MxioConnection

        /// <summary>
        /// No extra work is done here on connect; DigitalDevice reacts through the Connected event
        /// instead.
        /// </summary>
        protected override void OnConnected()
        {
        }

        #endregion
    }
}
