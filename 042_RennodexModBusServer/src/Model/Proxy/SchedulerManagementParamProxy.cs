using Rennodex.ModBusServer.Model.Panel;

namespace Rennodex.ModBusServer.Model.Proxy
{
    /// <summary>
    /// Класс proxy для <see cref="ModBusSchedulerManagementParam"/>
    /// </summary>
    public class SchedulerManagementParamProxy : ModBusParamProxy
    {
        /// <summary>
        /// Значение
        /// </summary>
        public short Value { get; set; }

        /// <summary>
        /// План выполнения
        /// </summary>
        public string Plan { get; set; }

        /// <summary>
        /// План выполнения анализов
        /// </summary>
        public SchedulerPlanItem[] Plans { get; set; }
    }
}
