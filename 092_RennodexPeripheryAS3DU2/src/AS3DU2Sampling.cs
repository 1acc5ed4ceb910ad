/*
 * Sampling step that starts with Speed at the module-wide default and Count at 5, and adds a
 * serialized FillVolume setting.
 */
using System.Runtime.Serialization;
using Rennodex.Periphery.ASCommon;
using Rennodex.PeripheryPlugin.Common;
using System.Resources;
using Rennodex.Periphery.Compilers;
using Rennodex.Analytic31.CommonClasses;

namespace Rennodex.Periphery.AS3DU2
{
    public class AS3DU2Sampling : Sampling
    {
		public const string FillVolumeStr = "FillVolume";

        public AS3DU2Sampling()
        {
            Speed = DefValues.DefSpeed;
            Count = 5;
        }

        double _fillVolume;

        /// <summary>
        /// DataMember includes FillVolume in data-contract serialization, and the setter passes
        /// FillVolumeStr to SetProperty as the property's name.
        /// </summary>
        [PropertyOrder(16), DataMember]
        public double FillVolume
        {
            get { return _fillVolume; }
            set { SetProperty(ref _fillVolume, value, FillVolumeStr); }
        }
    }
}
