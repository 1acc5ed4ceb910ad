/*
 * Holds four change-notifying flags for HPLC state: whether the HPLC is present, whether it is
 * purging, whether the detector is purging, and whether detector purging is possible. Each setter
 * raises its notification under the name kept in the matching public constant. Listeners can
 * therefore compare a changed property's name against these constants instead of string literals.
 */
using System.Net.Sockets;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator
{
    public class HplcStatus: NotifyPropertyChanged
    {
        public const string IsPurgingPropertyName = "IsPurging";
        bool _isPurging;
        public bool IsPurging
        {
            get { return _isPurging; }
            set { SetProperty(ref _isPurging, value, IsPurgingPropertyName); }
        }
        
        public const string IsHplcPresentPropertyName = "IsHplcPresent";
        bool _isHplcPresent;
        public bool IsHplcPresent
        {
            get { return _isHplcPresent; }
            set { SetProperty(ref _isHplcPresent, value, IsHplcPresentPropertyName); }
        }

        public const string IsDetectorPurgingPropertyName = "IsDetectorPurging";
        bool _isDetectorPurging;
        public bool IsDetectorPurging
        {
            get { return _isDetectorPurging; }
            set { SetProperty(ref _isDetectorPurging, value, IsDetectorPurgingPropertyName); }
        }

        public const string IsDetectorPurgingPossiblePropertyName = "IsDetectorPurgingPossible";
        bool _isDetectorPurgingPossible;
        public bool IsDetectorPurgingPossible
        {
            get { return _isDetectorPurgingPossible; }
            set { SetProperty(ref _isDetectorPurgingPossible, value, IsDetectorPurgingPossiblePropertyName); }
        }
    }
}
