/*
 * Gives power status from either Windows PowerStatus or IpponData one shape, so PowerServer can
 * log and convert both the same way. All values are fixed at construction.
 */
namespace PowerMonitor
{
    public class PowerStatusEx
    {

        /// <summary>
        /// Any other source leaves the defaults, which read as Offline with no charge flags.
        /// </summary>
        public PowerStatusEx(object source)
        {
            if (source is System.Windows.Forms.PowerStatus powerStatus)
            {
                PowerLineStatus = powerStatus.PowerLineStatus;
                BatteryChargeStatus = powerStatus.BatteryChargeStatus;
                BatteryFullLifetime = powerStatus.BatteryFullLifetime;
                BatteryLifePercent = powerStatus.BatteryLifePercent;
                BatteryLifeRemaining = powerStatus.BatteryLifeRemaining;
                return;
            }

            if (source is Ippon.IpponData ipponData)
            {
                PowerLineStatus = ipponData.AC ? System.Windows.Forms.PowerLineStatus.Online : System.Windows.Forms.PowerLineStatus.Offline;
                BatteryChargeStatus = GetChargeStatus(ipponData);
                // A fixed 100 seconds of full lifetime and 0 remaining, because IpponData carries
                // no lifetime readings.
                BatteryFullLifetime = 100;
                // Already a 0 to 1 fraction, the same scale as BatteryLifePercent.
                BatteryLifePercent = (float)ipponData.Percentage;
                BatteryLifeRemaining = 0;
                return;
            }
        }

        /// <summary>
        /// The checks run in order. On AC the result is Charging whatever the level. On battery,
        /// 0.5 gives Low and 0.3 gives Critical.
        /// </summary>
        private System.Windows.Forms.BatteryChargeStatus GetChargeStatus(Ippon.IpponData data)
        {
            if (!data.UpsPresent) return System.Windows.Forms.BatteryChargeStatus.NoSystemBattery;
            if (data.AC) return System.Windows.Forms.BatteryChargeStatus.Charging;
            if (data.Percentage > 0.67) return System.Windows.Forms.BatteryChargeStatus.High;
            if (data.Percentage > 0.34) return System.Windows.Forms.BatteryChargeStatus.Low;
            return System.Windows.Forms.BatteryChargeStatus.Critical;
        }

        public System.Windows.Forms.PowerLineStatus PowerLineStatus { get; private set; }
        public System.Windows.Forms.BatteryChargeStatus BatteryChargeStatus { get; private set; }
        public int BatteryFullLifetime { get; private set; }
        public float BatteryLifePercent { get; private set; }
        public int BatteryLifeRemaining { get; private set; }
    }
}
