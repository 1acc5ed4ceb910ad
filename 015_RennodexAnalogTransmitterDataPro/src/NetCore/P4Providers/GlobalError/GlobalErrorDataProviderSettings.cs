/*
 * Holds the user configuration of the global error provider as change-notifying properties. Each
 * setter goes through SetProperty, and the provider's subscription turns that into settings and
 * data change events. The whole object is round-tripped as JSON through the provider's Settings
 * string. By default, common mode is on with all mask bits set, so the combined check looks at
 * every bit of all three sources.
 */
using System.Diagnostics.CodeAnalysis;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.GlobalError
{
    public class GlobalErrorDataProviderSettings : Rennodex.AnalogTransmitter.DataProvider.Helpers.NotifyPropertyChanged
    {
        private GlobalErrorSource _source;
        public const string SourcePropertyName = nameof(Source);
        /// <summary>
        /// Used only when IsCommonResult is false, together with Source, to pick one bit from that
        /// source's error word.
        /// </summary>
        private Bits _bit = Bits.B00;
        public const string BitPropertyName = nameof(Bit);

        private string _analyticProject;
        public const string AnalyticProjectPropertyName = nameof(AnalyticProject);

        /// <summary>
        /// Defaults to true, so Source and Bit have no effect until common mode is switched off.
        /// </summary>
        private bool _isCommonResult = true;
        public const string IsCommonResultPropertyName = nameof(IsCommonResult);

        /// <summary>
        /// Left at the enum's zero member unless set; CorrectValue throws for any member other than
        /// On or Off.
        /// </summary>
        private ErrorSignalMeaning _errorSignalMeaning;
        public const string ErrorSignalMeaningPropertyName = nameof(ErrorSignalMeaning);

        /// <summary>
        /// Selects the bus through GlobalErrorsBuses.Get and filters bus change events; defaults to
        /// channel 0.
        /// </summary>
        private int _channel;
        public const string ChannelPropertyName = nameof(Channel);

        /// <summary>
        /// All 32 bits are set by default, so no panel error bit is excluded from the combined
        /// check.
        /// </summary>
        private uint _panelMask = 0xFFFFFFFF;
        public const string PanelMaskPropertyName = nameof(PanelMask);

        private uint _analyticMask = 0xFFFFFFFF;
        public const string AnalyticMaskPropertyName = nameof(AnalyticMask);

        private uint _analogTransmitterMask = 0xFFFFFFFF;
        public const string AnalogTransmitterMaskPropertyName = nameof(AnalogTransmitterMask);

        public GlobalErrorSource Source
        {
            get { return _source; }
            set { SetProperty(ref _source, value); }
        }

        public Bits Bit
        {
            get => _bit;
            set => SetProperty(ref _bit, value);
        }

        public string AnalyticProject
        {
            get => _analyticProject;
            set => SetProperty(ref _analyticProject, value);
        }

        public bool IsCommonResult
        {
            get => _isCommonResult;
            set => SetProperty(ref _isCommonResult, value);
        }

        public ErrorSignalMeaning ErrorSignalMeaning
        {
            get => _errorSignalMeaning;
            set => SetProperty(ref _errorSignalMeaning, value);
        }

        public int Channel
        {
            get => _channel;
            set => SetProperty(ref _channel, value);
        }

        public uint PanelMask
        {
            get => _panelMask;
            set => SetProperty(ref _panelMask, value);
        }

        public uint AnalyticMask
        {
            get => _analyticMask;
            set => SetProperty(ref _analyticMask, value);
        }

        public uint AnalogTransmitterMask
        {
            get => _analogTransmitterMask;
            set => SetProperty(ref _analogTransmitterMask, value);
        }
    }
}
