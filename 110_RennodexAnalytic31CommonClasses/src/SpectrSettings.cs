/*
 * Keeps the display options of a spectrum view as notifying properties and binds them to a
 * UniversalStorage through Register. Register pairs each option with a key built from a
 * caller-given prefix and with getter and setter lambdas, so one storage can hold several
 * instances under different prefixes. Colors are stored as ints through Utils.ToInt and
 * Utils.ToColor and enums as ints. When loaded, an enum value that is undefined or unreadable is
 * replaced with a fixed default. Register is virtual, so a subclass can add its own keys after the
 * base ones.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace Rennodex.Analytic31.CommonClasses
{
    public class SpectrSettings : BasePropertyChanged
    {
        public const string ShowProfileStr = "ShowProfile";

        private Orientation _orientation = Orientation.Horizontal;
        private Color _spectrLineColor = Colors.Magenta;
        private Color _labelColor = Colors.Blue;
        private SpectrLabels _spectrLabels = SpectrLabels.Percent;
        private double _percentValue = 50;
        private double _unitValue = 0;
        private int _roundDigits = 2;
        /// <summary>
        /// Not initialized, so AxisType starts at the SpectrAxis value 0 until it is set.
        /// </summary>
        private SpectrAxis _axisType;

        private bool _showProfile;

        public Orientation Orientation
        {
            get { return _orientation; }
            set
            {
                _orientation = value;
                OnPropertyChanged("Orientation");
            }
        }

        public Color SpectrLineColor
        {
            get { return _spectrLineColor; }
            set
            {
                _spectrLineColor = value;
                OnPropertyChanged("SpectrLineColor");
            }
        }

        public Color LabelColor
        {
            get { return _labelColor; }
            set
            {
                _labelColor = value;
                OnPropertyChanged("LabelColor");
            }
        }

        public SpectrLabels SpectrLabels
        {
            get { return _spectrLabels; }
            set
            {
                _spectrLabels = value;
                OnPropertyChanged("SpectrLabels");
            }
        }

        public double PercentValue
        {
            get { return _percentValue; }
            set
            {
                _percentValue = value;
                OnPropertyChanged("PercentValue");
            }
        }

        public double UnitValue
        {
            get { return _unitValue; }
            set
            {
                _unitValue = value;
                OnPropertyChanged("UnitValue");
            }
        }

        public int RoundDigits
        {
            get { return _roundDigits; }
            set
            {
                // Clamped to the range -1 to 15: 20 becomes 15 and -5 becomes -1.
                _roundDigits = Math.Min(15, Math.Max(-1, value));
                OnPropertyChanged("RoundDigits");
            }
        }

        /// <summary>
        /// Type of values on axes
        /// </summary>
        public SpectrAxis AxisType
        {
            get { return _axisType; }
            set
            {
                _axisType = value;
                OnPropertyChanged("AxisType");
            }
        }


        /// <summary>
        /// Show profile line
        /// </summary>
        public bool ShowProfile
        {
            get { return _showProfile; }
            set
            {
                // Unlike the other setters, this one raises no notification when the value does
                // not change.
                if (_showProfile == value) return;
                _showProfile = value;
                OnPropertyChanged(ShowProfileStr);
            }
        }

        /// <summary>
        /// Profile line color
        /// </summary>
        public Color ProfileColor
        {
            get { return _profileColor; }
            set
            {
                _profileColor = value;
                OnPropertyChanged("ProfileColor");
            }
        }

        private Color _profileColor = Colors.Black;

        /// <summary>
        /// Keys are the prefix followed by the option name, so prefix "Main" gives
        /// "MainOrientation". Setter lambdas such as (double)a and (int)a are unboxing casts: the
        /// stored object must be boxed as exactly that type, or InvalidCastException is thrown.
        /// </summary>
        public virtual void Register(UniversalStorage storage, string prefix)
        {
            storage.Register(prefix + "Orientation",
                             () => Orientation,
                             a => Orientation = (Orientation)a);

            storage.Register(prefix + "SpectrLineColor",
                                 () => Utils.ToInt(SpectrLineColor),
                                 a => SpectrLineColor = Utils.ToColor((int)a));

            storage.Register(prefix + "LabelColor",
                                 () => Utils.ToInt(LabelColor),
                                 a => LabelColor = Utils.ToColor((int)a));

            // SpectrLabels and AxisType are saved as plain ints; on load they go through the
            // validating setters below instead of a direct cast.
            storage.Register(prefix + "SpectrLabels",
                                 () => (int)SpectrLabels,
                                 SetSpectrLabels);

            storage.Register(prefix + "AxisType",
                                 () => (int)AxisType,
                                 SetAxisType);

            storage.Register(prefix + "PercentValue",
                                 () => PercentValue,
                                 a => PercentValue = (double)a);

            storage.Register(prefix + "UnitValue",
                                 () => UnitValue,
                                 a => UnitValue = (double)a);

            storage.Register(prefix + "RoundDigits",
                                 () => RoundDigits,
                                 a => RoundDigits = (int)a);

            storage.Register(prefix + ShowProfileStr,
                                 () => ShowProfile,
                                 a => ShowProfile = (bool)a);

            storage.Register(prefix + "ProfileColor",
                                 () => Utils.ToInt(ProfileColor),
                                 a => ProfileColor = Utils.ToColor((int)a));
        }

        /// <summary>
        /// The stored object is unboxed to int and cast to SpectrLabels. A number that is not a
        /// defined member, such as 99, falls back to Percent, and so does any exception, for
        /// example from a null or a non-int stored object.
        /// </summary>
        private void SetSpectrLabels(object a)
        {
            try
            {
                var spectrLabels = (SpectrLabels)(int)a;
                SpectrLabels = (Enum.GetValues(typeof(SpectrLabels)).Cast<SpectrLabels>().Contains(spectrLabels))
                                        ? spectrLabels
                                        : SpectrLabels.Percent;
            }
            catch (Exception)
            {
                SpectrLabels = SpectrLabels.Percent;
            }
        }

        /// <summary>
        /// Works the same way as SetSpectrLabels, with Units as the fallback.
        /// </summary>
        private void SetAxisType(object a)
        {
            try
            {
                var axisType = (SpectrAxis)(int)a;
                AxisType = (Enum.GetValues(typeof(SpectrAxis)).Cast<SpectrAxis>().Contains(axisType))
                                  ? axisType
                                  : SpectrAxis.Units;
            }
            catch (Exception)
            {
                AxisType = SpectrAxis.Units;
            }
        }
    }
}
