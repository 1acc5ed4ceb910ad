/*
 * Adds to AS3DUSampling a second serializable volume value, Volume2, which starts at 1 and is
 * assigned through the base class's SetProperty.
 */
using Rennodex.Periphery.AS3D;

namespace Rennodex.Periphery.AS3DU
{
    public class AS3DUDoubleSampling : AS3DUSampling
    {
        /// <summary>
        /// Property name passed to SetProperty whenever Volume2 is assigned.
        /// </summary>
        public const string Volume2Str = "Volume2";
        private double _volume2 = 1;
        [System.Runtime.Serialization.DataMember]
        [PeripheryPlugin.Common.PropertyOrder(35)]
        public double Volume2
        {
            get
            {
                return _volume2;
            }
            set
            {
                SetProperty(ref _volume2, value, Volume2Str);
            }
        }
    }
}
