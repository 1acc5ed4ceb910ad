/*
 * Holds one diagnostic parameter's samples across a time span. Data copies Samples to or from an
 * array, and Samples itself is left out of JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Rennodex.Panel.Instrument.Aggregator.Nc
{
	public class DiagnosticChannel : DiagnosticParamMetadata
	{
		public double[] Data
		{
			get => Samples.ToArray();
			set => Samples = value.ToList();
		}

		public DateTime Start { get; set; }
		public DateTime Stop { get; set; }

		[JsonIgnore()]
		public List<double> Samples { get; set; } = new List<double>();
	}
}
