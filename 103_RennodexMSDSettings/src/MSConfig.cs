/*
 * Keeps instrument configuration flags with change notification, four observable lists of settings
 * files for EI and CI in positive and negative polarity, and two pluggable conversion delegates.
 * FillSettings updates each list in place to match a new sequence of names, then sets
 * SettingsFilled and raises SettingsFilesUpdated. Convert(string, ...) asks Converter for default
 * tune values, and when the file name is empty it retries with a key built from the mode.
 * Convert(RangeParameter) asks ScanConverter for a scan duration and stores it on the range as a
 * cache. ConverterResult and ScanConvertParam carry the data that goes to and from these
 * delegates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace Rennodex.MSD.Settings
{
    public class MSConfig : INotifyPropertyChanged
    {
        #region Constants

        /// <summary>
        /// These constants are used as the property names in change notifications, so
        /// MSDSettingsVerify can compare against them instead of repeating the literal text.
        /// </summary>
        public const string SessionTimeStr = "SessionTime";
        public const string DirectInputPresentStr = "DirectInputPresent";
        public const string DirectInputTypeStr = "DirectInputType";
        public const string ChemicalIonisationPresentStr = "ChemicalIonisationPresent";

        #endregion 

        #region Fields

        private double _sessionTime;
        private bool _directInputPresent;
        private DirectInputType _directInputType;
        private bool _chemicalIonisationPresent;
        private bool _adminMode;
        private bool _settingsFilled;
        
        #endregion

        #region Events

        public event Action SettingsFilesUpdated;

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Properties

        public double SessionTime
        {
            get { return _sessionTime; }
            set
            {
                // An equal value returns early, so assigning the same session time raises no
                // PropertyChanged and does not rerun MSDSettingsVerify's correction.
                if (_sessionTime == value)
                    return;

                _sessionTime = value;
                OnPropertyChanged(SessionTimeStr);
            }
        }

        public bool DirectInputPresent
        {
            get { return _directInputPresent; }
            set
            {
                if (_directInputPresent == value)
                    return;

                _directInputPresent = value;
                OnPropertyChanged(DirectInputPresentStr);
            }
        }

        public DirectInputType DirectInputType
        {
            get { return _directInputType; }
            set
            {
                if (_directInputType == value)
                    return;

                _directInputType = value;
                OnPropertyChanged(DirectInputTypeStr);
            }
        }

        public bool ChemicalIonisationPresent
        {
            get { return _chemicalIonisationPresent; }
            set
            {
                if (_chemicalIonisationPresent == value)
                    return;

                _chemicalIonisationPresent = value;
                OnPropertyChanged(ChemicalIonisationPresentStr);
            }
        }

        public bool AdminMode
        {
            get { return _adminMode; }
            set
            {
                if (_adminMode == value)
                    return;

                _adminMode = value;
                OnPropertyChanged("AdminMode");
            }
        }

        public bool SettingsFilled
        {
            get { return _settingsFilled; }
            set
            {
                // Unlike the other setters, this one notifies on every assignment, so each
                // FillSettings call raises it even when the value is already true.
                _settingsFilled = value;
                OnPropertyChanged("SettingsFilled");
            }
        }

        public ObservableCollection<SettingsFile> EIPlusFiles { get; private set; }
        public ObservableCollection<SettingsFile> EIMinusFiles { get; private set; }
        public ObservableCollection<SettingsFile> CIPlusFiles { get; private set; }
        public ObservableCollection<SettingsFile> CIMinusFiles { get; private set; }

        /// <summary>
        /// Maps a tune file name to default values. While it is null, Convert returns
        /// ConverterResult.Default.
        /// </summary>
        public Func<string, ConverterResult> Converter { get; set; }

        /// <summary>
        /// Returns a scan duration for the given parameters. While it is null,
        /// Convert(RangeParameter) returns NaN.
        /// </summary>
        public Func<ScanConvertParam,double> ScanConverter { get; set; }
        #endregion

        #region Events Evoking Methods

        protected void OnSetttingsFilesUpdated()
        {
            var handler = SettingsFilesUpdated;
            if (handler != null)
                handler();
        }

        #endregion Events Evoking Methods

        #region Public Methods
        public ConverterResult Convert(string fileName, bool isPositive, bool isChemical)
        {
            // The local copy keeps the delegate from changing between the null check and the call.
            var converter = Converter;
            if (ReferenceEquals(converter, null))
                return ConverterResult.Default;

            var result = converter(fileName);

            // The retry happens only when the name is null or empty and the first result IsFake.
            // The key is built from a mode letter and a sign: isChemical false with isPositive
            // true gives "<E+>", and chemical with negative gives "<C->". A non-empty name that
            // yields a fake result is returned as it is.
            if (string.IsNullOrEmpty(fileName) && result.IsFake())
            {
                result = converter(string.Format("<{0}{1}>", isChemical ? "C" : "E", isPositive ? "+" : "-"));
            }

            return result;
        }

        /// <summary>
        /// Checks run in this order: with no ScanConverter the result is NaN, even if a duration is
        /// already cached; otherwise a cached Duration is returned; otherwise the duration is
        /// computed according to the range's type and written back.
        /// </summary>
        public double Convert(RangeParameter range)
        {
            var scanConverter = ScanConverter;

            if (ReferenceEquals(scanConverter, null))
                return double.NaN;

            // Any Duration that is not NaN counts as already computed, so a range whose masses
            // change keeps returning the old value until its Duration is NaN again.
            if (!ReferenceEquals(range, null) && !double.IsNaN(range.Duration))
                return range.Duration;

            // Each recognised subtype stores its result in range.Duration, so the next call
            // returns at the check above without calling the converter.
            var sValue = range as SingleValue;
            if (!ReferenceEquals(sValue, null))
            {
                double result = scanConverter(ScanConvertParam.FromSingleValue(sValue));
                range.Duration = result;
                return result;
            }

            var rValue = range as RangeValue;
            if (!ReferenceEquals(rValue, null))
            {
                double result = scanConverter(new ScanConvertParam
                {
                    FastScan = rValue.FastScan,
                    MaxMass = rValue.MaxMass,
                    MinMass = rValue.MinMass,
                    ScanLength = rValue.ScanLength
                });
                range.Duration = result;
                return result;
            }

            var lValue = range as ListValue;
            if (!ReferenceEquals(lValue, null))
            {
                // A list's duration is the sum of the durations of its single values; for example,
                // members that convert to 0.3 and 0.5 give 0.8. An empty list gives 0, and 0 is
                // then cached.
                double result = lValue.Value.Sum(value => scanConverter(ScanConvertParam.FromSingleValue(value)));
                range.Duration = result;
                return result;
            }

            // This is reached for a null range or an unrecognised subtype; in that case nothing is
            // cached.
            return double.NaN;
        }

        /// <summary>
        /// Uses only the first scan's tune file and polarity. isChemical matters only when that
        /// file name is empty and the placeholder key is needed.
        /// </summary>
        public ConverterResult GetDefValues(Segment segment, bool isChemical)
        {
            var converter = Converter;
            if (ReferenceEquals(converter, null) || ReferenceEquals(segment, null) || !segment.Scans.Any())
                return ConverterResult.Default;

            // Any() already guarantees an element, so this check only catches a null entry stored
            // in Scans.
            var scan = segment.Scans.FirstOrDefault();
            if (ReferenceEquals(scan, null))
                return ConverterResult.Default;

            // Any polarity other than Positive is passed on as negative.
            return Convert(scan.TuneFilename, scan.IonPolarity == Polarity.Positive, isChemical);
        }
        #endregion

        #region Constructors

        public MSConfig()
            : base()
        {
            EIPlusFiles = new ObservableCollection<SettingsFile>();
            EIMinusFiles = new ObservableCollection<SettingsFile>();
            CIPlusFiles = new ObservableCollection<SettingsFile>();
            CIMinusFiles = new ObservableCollection<SettingsFile>();
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// The four lists are synchronized first, then SettingsFilled is set, then
        /// SettingsFilesUpdated is raised, so handlers of that event see all four lists up to date.
        /// A null argument empties its list.
        /// </summary>
        public void FillSettings(IEnumerable<string> eiPlus, IEnumerable<string> eiMinus, IEnumerable<string> ciPlus, IEnumerable<string> ciMinus)
        {
            FillCollection(EIPlusFiles, eiPlus, SettingsType.EIPlus);
            FillCollection(EIMinusFiles, eiMinus, SettingsType.EIMinus);
            FillCollection(CIPlusFiles, ciPlus, SettingsType.CIPlus);
            FillCollection(CIMinusFiles, ciMinus, SettingsType.CIMinus);
            SettingsFilled = true;

            OnSetttingsFilesUpdated();
        }

        private void FillCollection(ObservableCollection<SettingsFile> collection, IEnumerable<string> settings, SettingsType type)
        {
            SynchronizeCollections(collection, settings, type);
        }

        /// <summary>
        /// Brings the collection to the same order as newSettings while reusing the SettingsFile
        /// objects it already has. Example: with [a,b,c] and new names [c,a,d], b is removed to
        /// give [a,c]; at i=0, a differs from c, and c is found at index 1 and swapped in to give
        /// [c,a]; at i=1, a already matches; at i=2, d is appended, giving [c,a,d].
        /// </summary>
        private static void SynchronizeCollections(ObservableCollection<SettingsFile> collection, IEnumerable<string> newSettings, SettingsType type)
        {
            if (ReferenceEquals(newSettings, null))
            {
                collection.Clear();
                return;
            }

            List<string> newSettingsList = newSettings.ToList();

            // Removal comes first, so every entry left in the collection has a name that is still
            // wanted, which the index walk below relies on.
            List<SettingsFile> rem = collection.Where(settingsFile => !newSettings.Contains(settingsFile.FileName)).ToList();
            foreach (SettingsFile settingsFile in rem)
            {
                collection.Remove(settingsFile);
            }

            // Conerted new Settings into a list to improve performance

            for (int i = 0; i < newSettingsList.Count; i++)
            {
                if (collection.Count > i)
                {
                    SettingsFile curEl = collection[i];
                    string newEl = newSettingsList[i];

                    if (curEl.FileName != newEl)
                    {
                        // With distinct names, the match found here lies after index i, because
                        // every slot before i already holds its target name.
                        SettingsFile el = collection.FirstOrDefault(a => a.FileName == newEl);

                        if (ReferenceEquals(el, null))
                            collection.Insert(i, new SettingsFile(newEl) { Type = type });
                        else
                        {
                            int index = collection.IndexOf(el);
                            SettingsFile temp = collection[i];
                            // The two entries trade places through the indexer, so the entry that
                            // was at i moves to the matched entry's old slot and is placed
                            // correctly at a later step.
                            collection[i] = el;
                            collection[index] = temp;
                        }
                    }
                }
                else
                {
                    // Once the index passes the end of the collection, the remaining names are
                    // appended in order.
                    collection.Add(new SettingsFile(newSettingsList[i]) { Type = type });
                }
            }
        }

        #endregion Public Methods

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }


    /// <summary>
    /// Default values returned by a converter. IsFake recognises a result whose gain is NaN and
    /// whose emission current equals cDefEmissionCurrent, which is the same pair that Default
    /// holds; DefMultiplierVoltage is not part of the check.
    /// </summary>
    public struct ConverterResult
    {
        private const double cDefGain = double.NaN;
        private const double cDefEmissionCurrent = -99999;

        public double DefGain;
        public double DefEmmissionCurrent;
        public double DefMultiplierVoltage;

        /// <summary>
        /// Returned when there is no converter or usable segment; IsFake returns true for it.
        /// </summary>
        public static ConverterResult Default = new ConverterResult
        {
            DefGain = double.NaN,
            DefEmmissionCurrent = -99999,
            DefMultiplierVoltage = double.NaN
        };

        public bool IsFake()
        {
            // IsNaN is needed because comparing a NaN with == is always false.
            return double.IsNaN(DefGain)
                && DefEmmissionCurrent == cDefEmissionCurrent;
        }
    }
    
    public class ScanConvertParam
    {
        /// <summary>
        /// Copies the four scan fields of a SingleValue; a null value throws
        /// NullReferenceException.
        /// </summary>
        public static ScanConvertParam FromSingleValue(SingleValue value)
        {
            return new ScanConvertParam
            {
                FastScan = value.FastScan,
                MaxMass = value.MaxMass,
                MinMass = value.MinMass,
                ScanLength = value.ScanLength
            };
        }

        public bool FastScan { get; set; }
        public double MaxMass { get; set; }
        public double MinMass { get; set; }
        public double ScanLength { get; set; }
    }
}
