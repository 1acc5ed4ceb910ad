/*
 * Header types for the .diag stream written by DiagnosticWriter. DiagnosticMetadata holds the
 * recording's start and stop times and maps each parameter's index in the stream to a
 * DiagnosticParamMetadata that describes it.
 */
using System;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator
{
    public class DiagnosticParamMetadata
    {
        public String Id { get; set; }
        public string InstrumentName { get; set; }
        public string DeviceName { get; set; }
        public int DeviceNumber { get; set; }
        public string ParamName { get; set; }
        public double Frequency { get; set; }

    }

    public class DiagnosticMetadata
    {
        /// <summary>
        /// Start is set when the writer is created; Stop is filled on Dispose, or from the file's
        /// last write time when still unset at compression.
        /// </summary>
        public DateTime Start { get; set; }
        public DateTime Stop { get; set; }

        /// <summary>
        /// Ключи - индексы в записываемом потоке.
        /// </summary>
        public SerializableDictionary<int, DiagnosticParamMetadata> ParamsMetadata { get; set; } = 
            new SerializableDictionary<int, DiagnosticParamMetadata>();
    }
}
