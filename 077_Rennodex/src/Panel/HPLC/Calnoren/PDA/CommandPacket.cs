using System;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.HPLC.Calnoren.Common;

namespace Rennodex.Panel.HPLC.Calnoren.PDA
{
    /// <summary>
    /// Команды
    /// </summary>
    public class CommandPacket : HeaderPacket
    {
        public enum Mode
        {
            /// <summary>
            /// Начать непрерывную передачу сигнала поглощения МОС
            /// </summary>
            MwContinuousAbsorbanceTransmissionStart,

            /// <summary>
            /// Начать непрерывную передачу сигнала поглощения ФДА
            /// </summary>
            PdaCotinuousAbsorbanceTransmissionStart,

            /// <summary>
            /// Начать непрерывную передачу сигнала напряжения
            /// </summary>
            AdContinuousVoltageTransmissionStart,

            /// <summary>
            /// Остановить передачу поглощения МОС
            /// </summary>
            MwAbsorbanceTransmissionStop,

            /// <summary>
            /// Остановить передачу поглощения ФДА
            /// </summary>
            PdaAbsorbanceTransmissionStop,

            /// <summary>
            /// Остановить передачу напряжения
            /// </summary>
            AdVoltageTransmissionStop,

            /// <summary>
            /// Передача значения интенсивности приёма МОС
            /// </summary>
            MwIntensityTransmission,

            /// <summary>
            /// Передача значения интенсивности приёма ФДА
            /// </summary>
            PdaIntensityTransmission,

            /// <summary>
            /// Передача однократного поглощения МОС
            /// </summary>
            MwAbsorbanceTransmission,

            /// <summary>
            /// Передача однократного поглощения ФДА
            /// </summary>
            PdaAbsorbanceTransmission,

            /// <summary>
            /// Нет
            /// </summary>
            None
        }

        private Mode _mode;

        /// <summary>
        /// Команды
        /// </summary>
        public CommandPacket(Mode mode)
            : base(0x30, requestParamsCount: 1, nameof(CommandPacket))
        {
            _mode = mode;
        }

        public override void Serialize(Helpers.Wrapper wrapper)
        {
            try
            {
                base.Serialize(wrapper);
                // Only the low byte of the code is compared.
                if (0x30 != (byte)((IPacket)this).Code)
                    return;

                // The mode is sent as its enum ordinal, converted to a float. For example,
                // PdaIntensityTransmission goes out as 7.0. On read, the float is converted back
                // to an int and cast to Mode. Reordering the enum changes the wire values.
                wrapper.AsSingle<float>(() => (int)CommandGatherData, v => CommandGatherData = (Mode)Convert.ToInt32(v));

                var padSize = 824 - wrapper.Position;

                //Заполнение пакета нулями
                wrapper.AsBytes(
                    (int)padSize,
                    () => new byte[padSize],
                    v => { });
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, $"Position={wrapper.Position}, Cmd={_mode}");
            }
        }

        [ParamsModelPresenter.AssignedParameter(Alias = "CommandGatherData")]
        public Mode CommandGatherData
        {
            get => _mode;
            // SetProperty raises change notification, so a mode read from the device is published
            // through this property.
            set => SetProperty(ref _mode, value);
        }
    }
}
