/*
 * Spectrum settings for a synchronized graph. The constructor changes the inherited defaults to a
 * black line with percent axis and labels. A library line color is added and persisted under its
 * own key, after the base keys, in Register.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace Rennodex.Analytic31.CommonClasses
{
    public class SynchroGraphSettings : SpectrSettings
    {
        private Color _librarySpectrLineColor = Colors.Red;

        public SynchroGraphSettings()
        {
            // These go through the notifying setters, so change notifications are raised during
            // construction.
            SpectrLineColor = Colors.Black;
            AxisType = SpectrAxis.Percent;
            SpectrLabels = SpectrLabels.Percent;
        }

        public Color LibrarySpectrLineColor
        {
            get { return _librarySpectrLineColor; }
            set
            {
                _librarySpectrLineColor = value;
                OnPropertyChanged("SpectrLineColor");
            }
        }

        #region Overrides of SpectrSettings

        [Localizable(false)]
        public override void Register(UniversalStorage storage, string prefix)
        {
            base.Register(storage, prefix);

            storage.Register(prefix + "LibrarySpectrLineColor",
                                 () => Utils.ToInt(LibrarySpectrLineColor),
                                 a => LibrarySpectrLineColor = Utils.ToColor((int)a));
        }

        #endregion
    }
}
