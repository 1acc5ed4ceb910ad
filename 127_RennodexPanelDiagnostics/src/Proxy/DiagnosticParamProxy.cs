/*
 * Flat, logic-free carrier for one DiagnosticParam and its subclass settings, such as Time,
 * StartChannel and InstrumentId. It also holds the run-time CurrentValue, CurrentState,
 * CurrentText and IsError that DiagnosticParam keeps out of XML.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Diagnostics;
using Rennodex.Panel.Diagnostics.Helpers;

namespace Rennodex.Panel.Diagnostics.Proxy
{
    public class DiagnosticParamProxy
    {
        public int Index { get; set; }
        public string Id { get; set; }

        public string Name { get; set; }

        public Bit Bit { get; set; }

        public bool IsActive { get; set; }

        public double Time { get; set; }

        public bool HasTime { get; set; }

        public int StartChannel { get; set; }

        public bool HasStartChannel { get; set; }

        public string InstrumentId { get; set; }

        public bool HasInstrument { get; set; }

        public string DeviceId { get; set; }
        public int DeviceNumber { get; set; }
        public string ParameterId { get; set; }
        /// <summary>
        /// Unset enums take their zero members: Measured for ValueType and Outside for Range.
        /// </summary>
        public ChromatographParamValueType ValueType { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public ChromatographParamRange Range { get; set; }
        public bool HasChromatographParam { get; set; }

        /// <summary>
        /// Null when no numeric reading exists; DiagnosticParam.SetCurrent already turns NaN into
        /// null.
        /// </summary>
        public double? CurrentValue { get; set; }

        public string CurrentState { get; set; }

        public string CurrentText { get; set; }

        public bool IsError { get; set; }
    }
}
