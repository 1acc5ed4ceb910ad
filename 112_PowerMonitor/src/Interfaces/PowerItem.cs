/*
 * Serializable power snapshot pushed to clients through UpdateStatus. PowerStatusConverter fills
 * it, with Percents on a 0 to 100 scale and both lifetimes converted from seconds.
 */
using System;
using System.Runtime.Serialization;

namespace PowerMonitor.Interfaces
{
    [DataContract]
    public class PowerItem
    {
        [DataMember]
        public Status Status { get; set; }

        [DataMember]
        public ChargeStatus ChargeStatus { get; set; }

        [DataMember]
        public float Percents { get; set; }

        [DataMember]
        public TimeSpan LifeTimeRemaining { get; set; }

        [DataMember]
        public TimeSpan FullLifeTime { get; set; }
    }
}
