using System.Runtime.Serialization;
using Rennodex.Chromatogram.Model;

namespace Rennodex.Analytic31.CommonClasses
{
	/// <summary>
	/// Пик ионов
	/// </summary>
	[DataContract]
	public class IonoPeak
	{
		/// <summary>
		/// Координаты пика
		/// </summary>
		[DataMember(Name = "P")]
		public PeakPoints Points { get; set; }

		/// <summary>
		/// Масса
		/// </summary>
		[DataMember(Name = "M")]
		public int Mass { get; set; }

		/// <summary>
		/// Высота пика
		/// </summary>
		public double Height
		{
			get
			{
				// Height above the straight baseline from Begin to End, read at the Top time; e.g.
				// baseline 10 to 30 with top midway at 50 gives 30.
				return Points.Top.Response - Chromatogram.Model.Helpers.Line.X2Y(
					Points.Begin.Time,
					Points.Begin.Response,
					Points.End.Time,
					Points.End.Response,
					Points.Top.Time
				);
			}
		}
	}
}
