/*
 * Defines the data-contract settings for quality analysis. QualityAnalyseSettings holds one
 * IntegrationSettings and one TriangleSettings object. Each class exposes its private fields
 * through properties that raise a change notification named after the property on every
 * assignment. The serialized form is keyed by the short DataMember names on the private fields,
 * not by the property names, so the setters and their side effects play no part in reading or
 * writing it.
 */
using System.Runtime.Serialization;

namespace Rennodex.Analytic31.CommonClasses
{
    [System.Serializable]
    [DataContract]
    public class QualityAnalyseSettings : BasePropertyChanged
    {
        /// <summary>
        /// The DataMember names ("IS", "TS" and those below) are the keys in stored data; after
        /// renaming one, values saved under the old key are no longer read.
        /// </summary>
        [DataMember(Name = "IS")] private IntegrationSettings _integrationSettings = new IntegrationSettings();
        [DataMember(Name = "TS")] private TriangleSettings _triangleSettings = new TriangleSettings();

        /// <summary>
        /// Replacing the whole object notifies only "IntegrationSettings"; handlers attached to the
        /// old object's own properties keep watching the old object.
        /// </summary>
        public IntegrationSettings IntegrationSettings
        {
            get { return _integrationSettings; }
            set
            {
                _integrationSettings = value;
                OnPropertyChanged("IntegrationSettings");
            }
        }

        public TriangleSettings TriangleSettings
        {
            get { return _triangleSettings; }
            set
            {
                _triangleSettings = value;
                OnPropertyChanged("TriangleSettings");
            }
        }
    }

    [System.Serializable]
    [DataContract]
    public class IntegrationSettings : BasePropertyChanged
    {
        /// <summary>
        /// The initial values here are defaults for a newly constructed object.
        /// DataContractSerializer creates objects without running constructors or field
        /// initializers, so a member missing from stored data stays at 0 or false instead.
        /// </summary>
        [DataMember(Name = "H")] private double _minHeight = 12000;
        [DataMember(Name = "W")] private double _width = 4;
        [DataMember(Name = "T")] private double _threshold = 5;
        [DataMember(Name = "A")] private double _asymmetry = 0.7;
        [DataMember(Name = "P")] private double _plateau = 2;
        [DataMember(Name = "B")] private double _base = 0.5;

        /// <summary>
        /// The mass and time filters are each an on/off flag plus a minimum and a maximum, all
        /// starting at false and 0.
        /// </summary>
        [DataMember(Name = "UM")] private bool _useMassFilter;
        [DataMember(Name = "MinM")] private double _minMass;
        [DataMember(Name = "MaxM")] private double _maxMass;
        [DataMember(Name = "UT")] private bool _useTimeFilter;
        [DataMember(Name = "MinT")] private double _minTime;
        [DataMember(Name = "MaxT")] private double _maxTime;

        public double MinHeight
        {
            get { return _minHeight; }
            set
            {
                _minHeight = value;
                OnPropertyChanged("MinHeight");
            }
        }

        public double Width
        {
            get { return _width; }
            set
            {
                _width = value;
                OnPropertyChanged("Width");
            }
        }

        public double Threshold
        {
            get { return _threshold; }
            set
            {
                _threshold = value;
                OnPropertyChanged("Threshold");
            }
        }

        public double Asymmetry
        {
            get { return _asymmetry; }
            set
            {
                _asymmetry = value;
                OnPropertyChanged("Asymmetry");
            }
        }

        public double Plateau
        {
            get { return _plateau; }
            set
            {
                _plateau = value;
                OnPropertyChanged("Plateau");
            }
        }

        public double Base
        {
            get { return _base; }
            set
            {
                _base = value;
                OnPropertyChanged("Base");
            }
        }

        public bool UseMassFilter
        {
            get { return _useMassFilter; }
            set
            {
                _useMassFilter = value;
                OnPropertyChanged("UseMassFilter");
            }
        }

        public double MinMass
        {
            get { return _minMass; }
            set
            {
                _minMass = value;
                OnPropertyChanged("MinMass");
            }
        }

        public double MaxMass
        {
            get { return _maxMass; }
            set
            {
                _maxMass = value;
                OnPropertyChanged("MaxMass");
            }
        }

        public bool UseTimeFilter
        {
            get { return _useTimeFilter; }
            set
            {
                _useTimeFilter = value;
                OnPropertyChanged("UseTimeFilter");
            }
        }

        public double MinTime
        {
            get { return _minTime; }
            set
            {
                _minTime = value;
                OnPropertyChanged("MinTime");
            }
        }

        public double MaxTime
        {
            get { return _maxTime; }
            set
            {
                _maxTime = value;
                OnPropertyChanged("MaxTime");
            }
        }
    }

    [System.Serializable]
    [DataContract]
    public class TriangleSettings : BasePropertyChanged
    {
        /// <summary>
        /// Bounds that the three percent setters pass to MakeInRange.
        /// </summary>
        public const double MinPercent = 0;
        public const double MaxPercent = 100;

        [DataMember(Name = "UI")] private bool _useImprovedSpectr = true;
        [DataMember(Name = "IT")] private ImprovedSpectrType _improvedSpectrType = ImprovedSpectrType.Substraction;
        [DataMember(Name = "PW")] private double _percentHeight = 50;
        [DataMember(Name = "PL")] private double _percentLeft = 50;
        [DataMember(Name = "PR")] private double _percentRight = 50;

        public bool UseImprovedSpectr
        {
            get { return _useImprovedSpectr; }
            set
            {
                _useImprovedSpectr = value;
                OnPropertyChanged("UseImprovedSpectr");
            }
        }

        public ImprovedSpectrType ImprovedSpectrType
        {
            get { return _improvedSpectrType; }
            set
            {
                _improvedSpectrType = value;
                OnPropertyChanged("ImprovedSpectrType");
            }
        }

        public double PercentHeight
        {
            get { return _percentHeight; }
            set
            {
                // The value passes through MakeInRange with the 0 and 100 bounds before it is
                // stored; fields filled by deserialization do not go through this setter.
                _percentHeight = value.MakeInRange(MinPercent, MaxPercent);
                OnPropertyChanged("PercentHeight");
            }
        }

        public double PercentLeft
        {
            get { return _percentLeft; }
            set
            {
                _percentLeft = value.MakeInRange(MinPercent, MaxPercent);
                OnPropertyChanged("PercentLeft");
            }
        }

        public double PercentRight
        {
            get { return _percentRight; }
            set
            {
                _percentRight = value.MakeInRange(MinPercent, MaxPercent);
                OnPropertyChanged("PercentRight");
            }
        }
    }
}
