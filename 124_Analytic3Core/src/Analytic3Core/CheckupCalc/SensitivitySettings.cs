/*
 * Exposes one process-level option, whether calibration chromatograms take part in the sensitivity
 * calculation; it is stored as an Extra in ProcessExtras and announced through PropertyChanged.
 */
using System.ComponentModel;
using Rennodex.Chromatogram.Model;
using Rennodex.Chromatogram.Model.Helpers;

namespace Analytic3Core.CheckupCalc
{
    public class SensitivitySettings : SettingsBase
    {
        #region Constructor

        public SensitivitySettings(Extras processExtras, Extras chromatogramExtras)
            : base(processExtras, chromatogramExtras)
        {
            Init();
        }
        #endregion

        #region Extras

        /// <summary>
        /// Template entry whose Key identifies the stored value in ProcessExtras; the template
        /// itself carries the Value true.
        /// </summary>
        protected readonly Extra CalcCalibrationChromatogramsExtra = new Extra { Key = "CalcCalibrationChromatograms", Name = Analytic3Core.Resources.CalcCalibrationChromatograms, Value = true };

        public bool CalcCalibrationChromatograms
        {
            get
            {
                // The cast throws if the stored value is not a boolean.
                return (bool)ProcessExtras.Item(CalcCalibrationChromatogramsExtra).Value;
            }
            set
            {
                ProcessExtras.Item(CalcCalibrationChromatogramsExtra).Value = value;
                // Raised on every set, even when the value does not change, and after the write,
                // so handlers read the new value.
                PropertyChanged.Raise(this, "CalcCalibrationChromatograms");
            }
        }

        #endregion        

        #region INotifyPropertyChanged
        
        public override event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
