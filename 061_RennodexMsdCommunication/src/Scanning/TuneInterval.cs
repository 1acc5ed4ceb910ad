using System;
using System.Xml.Serialization;

namespace Rennodex.Msd.Communication.Scanning
{
	/// <summary>
	/// One step of the per-mass correction. Coeff applies from Mass upward, according to how the
	/// lookup is built.
	/// </summary>
	[Serializable]
	public class TuneInterval
	{
		[XmlAttribute]
		public double Mass { get; set; }
		[XmlAttribute]
		public double Coeff { get; set; }
		/// <summary>
		/// The coefficient as a measured value (an ion ratio tune's height).
		/// </summary>
		[XmlIgnore]
		public double Value { get => Coeff; set => Coeff = value; }
	}
}
