namespace Analytic4.Model
{
    /// <summary>
    /// Информация о рабочей панели
    /// </summary>
    public class A4PanelInfo
    {
        /// <summary>
        /// Параметры рабочей панели
        /// </summary>
        public A4PanelData data
        {
            get;
            set;
        }

        /// <summary>
        /// - Metod применяется в случае выполнения метода
        /// - Gradination применяется в случае выполнения градуировки  
        /// </summary>
        public string mode
        {
            // Mode is a free string; the values named above are not checked in this type.
            get;
            set;
        }

        /// <summary>
        /// глобальные набор правил запуска (например для обработки ошибок) - может попросить nf (по запросу из панели) 
        /// </summary>
        public string config
        {
            get;
            set;
        }

        /// <summary>
        /// Правила запуска и обработки для метода или градуировки
        /// </summary>
        public A4ModeConfig modeEx
        { 
            get; 
            set; 
        }

        /// <summary>
        /// глобальные правила обработки или вновь прикрепленные правила
        /// </summary>
        public A4ModeConfig configEx
        {
            get;
            set;
        }

        /// <summary>
        /// Правила обработки для специальных случаев - сейчас обработки для MSD
        /// </summary>
        public A4ModeConfig msdEx
        {
            get;
            set;
        }

        /// <summary>
        /// Параметры окружающей среды
        /// </summary>
        public A4Environment environment 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Массив параметров приборов
        /// </summary>
        public A4Instrument[] instruments 
        {
            // Several instruments may be listed; each carries its own activity flag and start
            // channel.
            get;
            set;
        }

        /// <summary>
        /// Доп. информация (анцентовано с A4PanelData) 
        /// </summary>
        public A4Extra extra
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Община информация о программе, пришедшей к нам
    /// </summary>
    public class A4PanelData
    {
        /// <summary>
        /// Версия панели
        /// </summary>
        public string version
        {
            get;
            set;
        }

        /// <summary>
        /// Новая версия панели, но пока еще запущена старая
        /// </summary>
        public string new_version
        {
            get;
            set;
        }

        /// <summary>
        /// Имя ПК панели
        /// </summary>
        public string host
        {
            get;
            set;
        }

        /// <summary>
        /// Имя NF сервера
        /// </summary>
        public string server
        {
            get;
            set;
        }

        /// <summary>
        /// ОС
        /// </summary>
        public string os
        {
            get;
            set;
        }

        /// <summary>
        /// Адресс онлайна
        /// </summary>
        public string log_url
        {
            get;
            set;
        }

        /// <summary>
        /// Ссылка чарта
        /// </summary>
        public string panel_url { 
            get; 
            set; 
        }

        /// <summary>
        /// Дополнительная информация о программе
        /// ms_source                - sim, file, echrom, sim_restore
        /// online_darebox           - TRUE или FALSE 
        /// integration_KROX_active  - 1 или 0 
        /// KROX_integration_version - KROXIntegrationPanel или KROXIntegrationPanel_2016 
        /// </summary>
        public A4Extra extra
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Массив параметров приборов
    /// </summary>
    public class A4Instrument
    {
        /// <summary>
        /// Redis key 
        /// </summary>
        public string id
        {
            get;
            set;
        }

        /// <summary>
        /// Ид устройства
        /// </summary>
        public string plugin_id
        {
            get;
            set;
        }

        /// <summary>
        /// Серийный номер
        /// </summary>
        public string serial_number
        {
            get;
            set;
        }

        /// <summary>
        /// Версия
        /// </summary>
        public string version
        {
            get;
            set;
        }

        /// <summary>
        /// Подключение - Local, Network, Simulated
        /// </summary>
        public string connection
        {
            get;
            set;
        }

        /// <summary>
        /// Начальный номер канала (обычно 1)
        /// </summary>
        public int? start_channel
        {
            // Nullable, so an absent start channel has to be told apart from an explicit value.
            get;
            set;
        }

        /// <summary>
        /// Определяет активность прибора – 1 / 0.
        /// </summary>
        public bool? is_active
        {
            // Stored as a nullable bool, so the 1 / 0 values arrive as true / false, and null
            // means not stated.
            get;
            set;
        }
    }

    /// <summary>
    /// Параметры окружающей среды
    /// </summary>
    public class A4Environment
    {
        /// <summary>
        /// Для попадания в 100% давление на балансе в фоне
        /// </summary>
        public double? ambient_pressure
        {
            // Every environment value is nullable so a missing reading stays distinct from zero.
            get;
            set;
        }

        /// <summary>
        /// Для попадания в 100% температура в лаборатории в фоне
        /// </summary>
        public double? ambient_temperature
        {
            get;
            set;
        }

        /// <summary>
        /// Ручная коррекция давления
        /// </summary>
        public double? manual_pressure
        {
            get;
            set;
        }

        /// <summary>
        /// Ручная коррекция температуры
        /// </summary>
        public double? manual_temperature 
        { 
            get; 
            set; 
        }


        public A4Extra extra
        {
            get;
            set;
        }

    }
}
