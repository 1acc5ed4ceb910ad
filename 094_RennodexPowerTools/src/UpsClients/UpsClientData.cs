namespace Rennodex.PowerTools.UpsClients
{
    /// <summary>
    /// данные, полученные от ИБП
    /// </summary>
    public class UpsClientData
    {
        /// <summary>
        /// входное напряжение, в вольтах
        /// </summary>
        public double InputVoltage { get; set; }

        /// <summary>
        /// напряжение на входе, при котором был осуществлен переход на питание от батарей
        /// </summary>
        public double InputFaultVoltage { get; set; }

        /// <summary>
        /// частота на входе, в Гц
        /// </summary>
        public double InputFrequency { get; set; }

        /// <summary>
        /// выходное напряжение в вольтах
        /// </summary>
        public double OutputVoltage { get; set; }

        /// <summary>
        /// температура, в ° С
        /// </summary>
        public double Temperature { get; set; }

        /// <summary>
        /// Загрузка по току % от полной мощности
        /// </summary>
        public double Load { get; set; }

        /// <summary>
        /// процент заряда
        /// </summary>
        public double Percentage { get; set; } = 0;

        /// <summary>
        /// наличие питания от сети
        /// </summary>
        public bool AC { get; set; } = true;

        /// <summary>
        /// есть ли связь с ИБП
        /// </summary>
        public bool UpsPresent { get; set; }
    }
}
