/*
 * Holds the loader settings that ASLoaderDevice fills from the hardware configuration: VialNumber
 * starts at 150 and raises a change notification under VialNumberStr, while ThermoLotok is a plain
 * property.
 */
using Rennodex.Analytic31.CommonClasses;

namespace Rennodex.Periphery.ASLoader
{
    public class ASLoaderConfig : BasePropertyChanged
    {
        public const string VialNumberStr = "VialNumber";
        private int _vialNumber = 150;
        public ASLoaderConfig()
        {
        }
      

        public int VialNumber
        {
            get => _vialNumber;
            set => SetProperty(ref _vialNumber, value, VialNumberStr);
        }

        public bool ThermoLotok { get; set; }
    }
}
