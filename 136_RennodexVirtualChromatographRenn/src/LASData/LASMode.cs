/*
 * Holds one sampler method: a name, id and path; before-dose and after-dose washing steps, each an
 * on/off flag with a number; vial numbers; dilution and derivatization settings; sample and end
 * volumes; and an analysis time. Every backing-field setter except MethodPath raises
 * PropertyChanged, and SampleVolume and CheckSampling together keep AnalysisSampleVolume in step.
 * The constructor fills two option lists, speed values and reagent vial letters. Serialize
 * exchanges the method settings with a StreamWrapper in a fixed order that defines the stream
 * layout. The name, id, path, option lists and AnalysisSampleVolume are not part of that exchange.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;
using Rennodex.VirtualChromatograph.Rennodex.LiquidAutoSampler.LASDataManager.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.LiquidAutoSampler.LASDataManager.LASData
{
    [Serializable]
    public class LASMode : ILasMode
    {
        /// <summary>
        /// A fixed identifier string in braced GUID form, which differs in format from the
        /// hyphen-free ids that new instances get for MethodId.
        /// </summary>
        public const string DefaultModeId = "{C824BF5A-D6A2-41AA-ABD4-D7C6A0759A7A}";

        [XmlIgnore]
        private readonly ModeParametersInfo modeParametersInfo;

        /// <summary>
        /// [XmlIgnore] keeps the option lists out of XmlSerializer output. XmlSerializer builds
        /// instances through the parameterless constructor, so a loaded mode still gets its lists
        /// from there.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<ModeSpeed> ModeSpeedParams { get; set; }

        [XmlIgnore]
        public ObservableCollection<ReagentVialIndexes> ReagentVialIndexesParams { get; set; }

        /// <summary>
        /// This public field is also excluded from XML. It starts as an empty list in the
        /// constructor, and nothing in this class adds to it.
        /// </summary>
        [XmlIgnore]
        public List<string> ModeWrongParameters;

        #region MethodParams

        /// <summary>
        /// The three method properties are public read/write, so XmlSerializer writes them, but
        /// Serialize never passes them to the stream.
        /// </summary>
        public string MethodName
        {
            get => _methodName;
            set
            {
                _methodName = value;
                RaisePropertyChanged(nameof(MethodName));
            }
        }
        private string _methodName = "CurrentMethod";

        public string MethodId
        {
            get => _methodId;
            set
            {
                _methodId = value;
                RaisePropertyChanged(nameof(MethodId));
            }
        }
        /// <summary>
        /// Each new instance gets a fresh Guid formatted with "N", which gives 32 hex digits with
        /// no hyphens or braces. Loading a saved mode through XmlSerializer replaces it through the
        /// setter.
        /// </summary>
        private string _methodId = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Unlike the other setters, this one raises no PropertyChanged, so bound views do not
        /// refresh when the path changes.
        /// </summary>
        public string MethodPath
        {
            get => _methodPath;
            set => _methodPath = value;
        }
        private string _methodPath = string.Empty;

        #endregion

        /// <summary>
        /// The collections must exist before AddElementsToComboboxes runs, because it adds to them;
        /// calling it first would throw NullReferenceException.
        /// </summary>
        public LASMode()
        {
            modeParametersInfo = new ModeParametersInfo();
            ModeWrongParameters = new List<string>();
            ModeSpeedParams = new ObservableCollection<ModeSpeed>();
            ReagentVialIndexesParams = new ObservableCollection<ReagentVialIndexes>();
            AddElementsToComboboxes();
        }

        /// <summary>
        /// Adds four speed strings and four reagent vial letters, and insertion order is the order
        /// listeners see. Since this runs in the constructor, a second call would add duplicates.
        /// </summary>
        private void AddElementsToComboboxes()
        {
            ModeSpeedParams.Add(new ModeSpeed("25"));
            ModeSpeedParams.Add(new ModeSpeed("50"));
            ModeSpeedParams.Add(new ModeSpeed("75"));
            ModeSpeedParams.Add(new ModeSpeed("100"));

            ReagentVialIndexesParams.Add(new ReagentVialIndexes("A"));
            ReagentVialIndexesParams.Add(new ReagentVialIndexes("B"));
            ReagentVialIndexesParams.Add(new ReagentVialIndexes("C"));
            ReagentVialIndexesParams.Add(new ReagentVialIndexes("D"));
        }

        public ushort WashingVolume
        {
            get => _washingVolume;
            set
            {
                _washingVolume = value;
                RaisePropertyChanged(nameof(WashingVolume));
            }
        }
        private ushort _washingVolume;

        public byte SolventVialNumber
        {
            get => _solventVialNumber;
            set
            {
                _solventVialNumber = value;
                RaisePropertyChanged(nameof(SolventVialNumber));
            }
        }
        private byte _solventVialNumber;

        public byte VialANumber
        {
            get => _vialANumber;
            set
            {
                _vialANumber = value;
                RaisePropertyChanged(nameof(VialANumber));
            }
        }
        private byte _vialANumber;

        public byte VialBNumber
        {
            get => _vialBNumber;
            set
            {
                _vialBNumber = value;
                RaisePropertyChanged(nameof(VialBNumber));
            }
        }
        private byte _vialBNumber;

        public float EndVolume
        {
            get => _endVolume;
            set
            {
                _endVolume = value;
                RaisePropertyChanged(nameof(EndVolume));
            }
        }
        private float _endVolume;

        public ushort DilutionCoefficient
        {
            get => _dilutionCoefficient;
            set
            {
                _dilutionCoefficient = value;
                RaisePropertyChanged(nameof(DilutionCoefficient));
            }
        }
        private ushort _dilutionCoefficient;

        public float DerivatizationVolume
        {
            get => _derivatizationVolume;
            set
            {
                _derivatizationVolume = value;
                RaisePropertyChanged(nameof(DerivatizationVolume));
            }
        }
        private float _derivatizationVolume;

        /// <summary>
        /// Setting the sample volume also sets AnalysisSampleVolume: to the same value when
        /// CheckSampling is true, otherwise to 0. AnalysisSampleVolume's PropertyChanged fires
        /// before SampleVolume's.
        /// </summary>
        public float SampleVolume
        {
            get => _sampleVolume;
            set
            {
                _sampleVolume = value;
                AnalysisSampleVolume = CheckSampling ? value : 0F;
                RaisePropertyChanged(nameof(SampleVolume));
            }
        }
        private float _sampleVolume;

        /// <summary>
        /// A derived value that SampleVolume and CheckSampling both assign. Its public setter
        /// accepts other values, but the next assignment to either of those properties recomputes
        /// it.
        /// </summary>
        public float AnalysisSampleVolume
        {
            get => _analysisSampleVolume;
            set
            {
                _analysisSampleVolume = value;
                RaisePropertyChanged(nameof(AnalysisSampleVolume));
            }
        }
        private float _analysisSampleVolume;

        public byte ReagentVialNumber
        {
            get => _reagentVialNumber;
            set
            {
                _reagentVialNumber = value;
                RaisePropertyChanged(nameof(ReagentVialNumber));
            }
        }
        private byte _reagentVialNumber;

        public byte VialNumber
        {
            get => _vialNumber;
            set
            {
                _vialNumber = value;
                RaisePropertyChanged(nameof(VialNumber));
            }
        }
        private byte _vialNumber;

        public byte WashingPortBeforeDoseNumber
        {
            get => _washingPortBeforeDoseNumber;
            set
            {
                _washingPortBeforeDoseNumber = value;
                RaisePropertyChanged(nameof(WashingPortBeforeDoseNumber));
            }
        }
        private byte _washingPortBeforeDoseNumber;

        /// <summary>
        /// Mirrors the SampleVolume rule: turning the flag on copies the current sample volume into
        /// AnalysisSampleVolume, and turning it off sets it to 0. Example: with SampleVolume 5 and
        /// CheckSampling false, AnalysisSampleVolume is 0; setting CheckSampling true makes it 5.
        /// </summary>
        public bool CheckSampling
        {
            get => _checkSampling;
            set
            {
                _checkSampling = value;
                AnalysisSampleVolume = value ? SampleVolume : 0F;
                RaisePropertyChanged(nameof(CheckSampling));
            }
        }
        private bool _checkSampling;

        public bool CheckWashingPortBeforeDose
        {
            get => _checkWashingPortBeforeDose;
            set
            {
                _checkWashingPortBeforeDose = value;
                RaisePropertyChanged(nameof(CheckWashingPortBeforeDose));
            }
        }
        private bool _checkWashingPortBeforeDose;

        public byte WashingInjectionPortBeforeDoseNumber
        {
            get => _washingInjectionPortBeforeDoseNumber;
            set
            {
                _washingInjectionPortBeforeDoseNumber = value;
                RaisePropertyChanged(nameof(WashingInjectionPortBeforeDoseNumber));
            }
        }
        private byte _washingInjectionPortBeforeDoseNumber;

        public bool CheckWashingInjectionPortBeforeDose
        {
            get => _checkWashingInjectionPortBeforeDose;
            set
            {
                _checkWashingInjectionPortBeforeDose = value;
                RaisePropertyChanged(nameof(CheckWashingInjectionPortBeforeDose));
            }
        }
        private bool _checkWashingInjectionPortBeforeDose;

        public byte SolventWashingInVialBeforeDoseNumber
        {
            get => _solventWashingInVialBeforeDoseNumber;
            set
            {
                _solventWashingInVialBeforeDoseNumber = value;
                RaisePropertyChanged(nameof(SolventWashingInVialBeforeDoseNumber));
            }
        }
        private byte _solventWashingInVialBeforeDoseNumber;

        public bool CheckSolventWashingInVialBeforeDose
        {
            get => _checkSolventWashingInVialBeforeDose;
            set
            {
                _checkSolventWashingInVialBeforeDose = value;
                RaisePropertyChanged(nameof(CheckSolventWashingInVialBeforeDose));
            }
        }
        private bool _checkSolventWashingInVialBeforeDose;

        public bool Dilution
        {
            get => _dilution;
            set
            {
                _dilution = value;
                RaisePropertyChanged(nameof(Dilution));
            }
        }
        private bool _dilution;

        public bool Derivatization
        {
            get => _derivatization;
            set
            {
                _derivatization = value;
                RaisePropertyChanged(nameof(Derivatization));
            }
        }
        private bool _derivatization;

        public byte WashingPortAfterDoseNumber
        {
            get => _washingPortAfterDoseNumber;
            set
            {
                _washingPortAfterDoseNumber = value;
                RaisePropertyChanged(nameof(WashingPortAfterDoseNumber));
            }
        }
        private byte _washingPortAfterDoseNumber;

        public bool CheckWashingPortAfterDose
        {
            get => _checkWashingPortAfterDose;
            set
            {
                _checkWashingPortAfterDose = value;
                RaisePropertyChanged(nameof(CheckWashingPortAfterDose));
            }
        }
        private bool _checkWashingPortAfterDose;

        public byte WashingInjectionPortAfterDoseNumber
        {
            get => _washingInjectionPortAfterDoseNumber;
            set
            {
                _washingInjectionPortAfterDoseNumber = value;
                RaisePropertyChanged(nameof(WashingInjectionPortAfterDoseNumber));
            }
        }
        private byte _washingInjectionPortAfterDoseNumber;

        public bool CheckWashingInjectionPortAfterDose
        {
            get => _checkWashingInjectionPortAfterDose;
            set
            {
                _checkWashingInjectionPortAfterDose = value;
                RaisePropertyChanged(nameof(CheckWashingInjectionPortAfterDose));
            }
        }
        private bool _checkWashingInjectionPortAfterDose;

        public byte SolventWashingInVialAfterDoseNumber
        {
            get => _solventWashingInVialAfterDoseNumber;
            set
            {
                _solventWashingInVialAfterDoseNumber = value;
                RaisePropertyChanged(nameof(SolventWashingInVialAfterDoseNumber));
            }
        }
        private byte _solventWashingInVialAfterDoseNumber;

        public bool CheckSolventWashingInVialAfterDose
        {
            get => _checkSolventWashingInVialAfterDose;
            set
            {
                _checkSolventWashingInVialAfterDose = value;
                RaisePropertyChanged(nameof(CheckSolventWashingInVialAfterDose));
            }
        }
        private bool _checkSolventWashingInVialAfterDose;

        public ushort AnalysisTime
        {
            get => _analysisTime;
            set
            {
                _analysisTime = value;
                RaisePropertyChanged(nameof(AnalysisTime));
            }
        }
        private ushort _analysisTime;

        public bool ModeFlag
        {
            get => _modeFlag;
            set
            {
                _modeFlag = value;
                RaisePropertyChanged(nameof(ModeFlag));
            }
        }
        private bool _modeFlag;

        /// <summary>
        /// Range check with inclusive bounds: a value below min or above max is rejected by
        /// returning oldValue. Example: newValue 120 with oldValue 50 and range 0..100 returns 50,
        /// while newValue 100 returns 100.
        /// </summary>
        private static ushort Validation(ushort newValue, ushort oldValue, ushort min, ushort max)
        {
            if (newValue < min) return oldValue;
            if (newValue > max) return oldValue;
            return newValue;
        }

        /// <summary>
        /// Byte overload with the same inclusive rule.
        /// </summary>
        private static byte Validation(byte newValue, byte oldValue, byte min, byte max)
        {
            if (newValue < min) return oldValue;
            if (newValue > max) return oldValue;
            return newValue;
        }

        /// <summary>
        /// Float overload. Every comparison with NaN is false, so a NaN newValue passes both checks
        /// and is returned.
        /// </summary>
        private static float Validation(float newValue, float oldValue, float min, float max)
        {
            if (newValue < min) return oldValue;
            if (newValue > max) return oldValue;
            return newValue;
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// NonSerialized on the backing field keeps subscribers out of serialized copies.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// The order of these calls is the stream layout: before-dose flags, then their numbers,
        /// washing volume, vials, dilution and derivatization, sample settings, after-dose numbers
        /// and flags, and analysis time. Moving, adding or removing a call shifts every value after
        /// it. Values the wrapper assigns go through the property setters, so PropertyChanged fires
        /// for each one.
        /// </summary>
        public void Serialize(StreamWrapper stream)
        {
            stream.AsBool(() => CheckWashingPortBeforeDose, val => CheckWashingPortBeforeDose = val);
            stream.AsBool(() => CheckWashingInjectionPortBeforeDose, val => CheckWashingInjectionPortBeforeDose = val);
            stream.AsBool(() => CheckSolventWashingInVialBeforeDose, val => CheckSolventWashingInVialBeforeDose = val);

            stream.AsByte(() => WashingPortBeforeDoseNumber, val => WashingPortBeforeDoseNumber = val);
            stream.AsByte(() => WashingInjectionPortBeforeDoseNumber, val => WashingInjectionPortBeforeDoseNumber = val);
            stream.AsByte(() => SolventWashingInVialBeforeDoseNumber, val => SolventWashingInVialBeforeDoseNumber = val);


            stream.AsUInt16(() => WashingVolume, val => WashingVolume = val);

            stream.AsByte(() => SolventVialNumber, val => SolventVialNumber = val);
            stream.AsByte(() => VialANumber, val => VialANumber = val);
            stream.AsByte(() => VialBNumber, val => VialBNumber = val);
            // EndVolume, DerivatizationVolume and SampleVolume are the float fields, and each
            // passes a multiplier of 10 to the wrapper.
            stream.AsFloat32(() => EndVolume, val => EndVolume = val, multiplier: 10F);
            stream.AsBool(() => Dilution, val => Dilution = val);
            stream.AsUInt16(() => DilutionCoefficient, val => DilutionCoefficient = val);
            stream.AsFloat32(() => DerivatizationVolume, val => DerivatizationVolume = val, multiplier: 10F);
            stream.AsBool(() => Derivatization, val => Derivatization = val);
            stream.AsByte(() => ReagentVialNumber, val => ReagentVialNumber = val);
            stream.AsByte(() => VialNumber, val => VialNumber = val);
            // SampleVolume comes before CheckSampling, and the CheckSampling setter recomputes
            // AnalysisSampleVolume from the SampleVolume already set. After both calls it
            // therefore matches the pair, whatever it held before.
            stream.AsFloat32(() => SampleVolume, val => SampleVolume = val, multiplier: 10F);
            stream.AsBool(() => CheckSampling, val => CheckSampling = val);

            // The after-dose group reverses the before-dose order: the three numbers come first,
            // then the three flags.
            stream.AsByte(() => WashingPortAfterDoseNumber, val => WashingPortAfterDoseNumber = val);
            stream.AsByte(() => WashingInjectionPortAfterDoseNumber, val => WashingInjectionPortAfterDoseNumber = val);
            stream.AsByte(() => SolventWashingInVialAfterDoseNumber, val => SolventWashingInVialAfterDoseNumber = val);
            stream.AsBool(() => CheckWashingPortAfterDose, val => CheckWashingPortAfterDose = val);
            stream.AsBool(() => CheckWashingInjectionPortAfterDose, val => CheckWashingInjectionPortAfterDose = val);
            stream.AsBool(() => CheckSolventWashingInVialAfterDose, val => CheckSolventWashingInVialAfterDose = val);

            // AnalysisTime ends the layout; ModeFlag is never exchanged with the stream.
            stream.AsUInt16(() => AnalysisTime, val => AnalysisTime = val);
        }

        #endregion
    }
}
