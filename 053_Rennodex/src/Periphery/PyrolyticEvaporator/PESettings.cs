/*
 * Per-stage settings that name the method to run by Id and the sample type, and turn both to and
 * from strings for mode and analysis state.
 */
using System;
using Rennodex.Panel.Peripheral.Common;
using Rennodex.PeripheryPlugin.Common;

namespace Rennodex.Periphery.PyrolyticEvaporator
{
    public class PESettings : PeripherySettingsBase
    {
        private string _methodId;
        private PESampleType _sampleType = PESampleType.Solid;

        public PESettings(IPeripheralDevice device)
        {
            Device = device;
        }


        protected override string GetModeState()
        {
            return MethodId;
        }

        protected override void SetModeState(string value)
        {
            MethodId = value;
        }

        protected override string GetAnalysisState()
        {
            // Stored as the enum's integer text; on the way back, Enum.TryParse accepts that or a
            // name, and text it cannot parse keeps the current value.
            return ((int)SampleType).ToString();
        }

        protected override void SetAnalysisState(string value)
        {
            PESampleType st;
            if (Enum.TryParse(value, out st))
                SampleType = st;
        }

        public PESampleType SampleType
        {
            get { return _sampleType; }
            set { SetProperty(ref _sampleType, value, "SampleType"); }
        }

        public string MethodId
        {
            get { return _methodId; }
            set { SetProperty(ref _methodId, value, "MethodId"); }
        }
    }
}
