using System.Runtime.CompilerServices;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.Oven
{
    internal class TargetTempPacket : NotifyPropertyChanged, IPacket
    {
          
        public void Serialize(Wrapper wrapper)
        {
            // Scaling by 100 limits each value to -327.68 through 327.67.
            wrapper.AsInt16(() => TargetTempRadiatorI*100.0, (temp) => TargetTempRadiatorI = temp/100.0);
            wrapper.AsInt16(() => TargetTempRadiatorII * 100.0, (temperature) => TargetTempRadiatorII = temperature/100.0);
        }


        public const string TargetTempRadiatorIPropertyName = "TargetTempRadiatorI";
        private double _targetTempRadiatorI;
        public double TargetTempRadiatorI
        {
            get { return _targetTempRadiatorI; }
            set { SetProperty(ref _targetTempRadiatorI, value, TargetTempRadiatorIPropertyName); }
        }

        public const string TargetTempRadiatorIIPropertyName = "TargetTempRadiatorII";

        private double _targetTempRadiatorII;
        public double TargetTempRadiatorII
        {
            get { return _targetTempRadiatorII; }
            set { SetProperty(ref _targetTempRadiatorII, value, TargetTempRadiatorIIPropertyName); }
        }

        public byte Id
        {
            // Fixed packet identifier, the same for every instance.
            get { return 0x0F; }
        }
    }
}
