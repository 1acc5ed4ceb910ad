/*
 * Latest UPS readings, written by IpponUpsClient.ParseQ1 and turned into a power status by
 * PowerStatusEx.
 */
namespace PowerMonitor.Ippon
{
    public class IpponData
    {
        public double InputVoltage { get; set; }
        public double InputFrequency { get; set; }

        public double OutputVoltage { get; set; }

        public double OutputFrequency { get; set; }

        public double Temperature { get; set; }

        public double Load { get; set; }


        /// <summary>
        /// A fraction from 0 to 1, not a percentage, because ParseQ1 clamps it to that range.
        /// </summary>
        public double Percentage { get; set; }

        public bool UpsPresent { get; set; }

        /// <summary>
        /// Starts true, so a UPS that has not answered yet reads as mains power.
        /// </summary>
        public bool AC { get; set; } = true;
    }
}
