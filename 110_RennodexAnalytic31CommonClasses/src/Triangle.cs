using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Rennodex.Analytic31.CommonClasses.Properties;

namespace Rennodex.Analytic31.CommonClasses
{
	/// <summary>
	/// Класс MS спектра
	/// </summary>
	[DataContract]
	public class Triangle : BasePropertyChanged
	{
		public const string CandidateStr = "Candidate";

		/// <summary>
		/// Спектры полученные опытным путём
		/// </summary>
		[DataMember(Name = "IP")]
		private List<IonoPeak> _ionoPeaks = new List<IonoPeak>();

		/// <summary>
		/// Объект с которым связан объект Triangle с помощью имеющего свойства дескриптора Tag
		/// </summary>
		private object _graphObject;

        /// <summary>
        /// Исходные точки спектра (массы и интенсивности)
        /// </summary>
		private List<PointD> _sourcePoints;

		/// <summary>
		/// Максимальная интенсивность массы
		/// </summary>
		private double _max = double.MinValue;

		/// <summary>
		/// Компоненты
		/// </summary>
		private List<NISTComponent> _components;

		/// <summary>
		/// Выбранный компонент - используется для хранения выбранного кандидата
		/// </summary>
		private int _candidateNumber;

		/// <summary>
		/// Выбранный компонент в списке компонентов. null, если индекс выходит за пределы массива
		/// </summary>
		private NISTComponent _candidate;

		/// <summary>
		/// Конструктор
		/// </summary>
		public Triangle()
		{

		}

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="samples"></param>
		/// <param name="mass"></param>
		/// <param name="points"></param>
		/// <param name="height"></param>
        public Triangle(Rennodex.Chromatogram.Model.Samples samples, int mass, Rennodex.Chromatogram.Model.PeakPoints points, double height, object msdChannelInfo)
		{
			// Must be created before AppendFrom adds points.
			_sourcePoints = new List<PointD>();
			double time = points.Top.Time;
			ReperTime = time;
			Left = points.Begin.Time;
			Right = points.End.Time;
			ReperHeight = height;
			ReperMass = mass;
			// Both start at the first peak time; AppendFrom widens the range.
			MinTime = time;
			MaxTime = time;

            this.MsdChannelInfo = msdChannelInfo;

			AppendFrom(samples, mass, points, height);
		}

        [Browsable(false)]
        public object MsdChannelInfo { get; set; }


		/// <summary>
		/// Добавить пик
		/// </summary>
		public void AppendFrom(Rennodex.Chromatogram.Model.Samples samples, int mass, Rennodex.Chromatogram.Model.PeakPoints points, double height)
		{
			double time = points.Top.Time;
            
			// The reference peak is replaced only by a strictly taller one; equal heights keep the
			// first.
			if (height > ReperHeight)
			{
				ReperHeight = height;
				ReperTime = points.Top.Time;
				Left = points.Begin.Time;
				Right = points.End.Time;
				ReperMass = mass;
			}

			AppendFrom(samples, mass, points);
		}

		
		/// <summary>
		/// Найденные вершины пиков
		/// </summary>
		public List<IonoPeak> IonoPeaks 
		{
			get
			{
				return _ionoPeaks;
			}
			set
			{
				_ionoPeaks = value ?? new List<IonoPeak>();
			}
		}

		/// <summary>
		/// Объект с которым связан объект Triangle с помощью имеющего свойства дескриптора Tag
		/// </summary>
		public object GraphObject
		{
			get
			{
				return _graphObject;
			}
		}

		/// <summary>
		/// Установить объект с которым связан объект Triangle с помощью имеющего свойства дескриптора Tag
		/// </summary>
		/// <param name="obj"></param>
		public void SetGraphObject(object obj)
		{
			_graphObject = obj;

		}

		public void AppendFrom(Rennodex.Chromatogram.Model.Samples samples, int mass, Rennodex.Chromatogram.Model.PeakPoints points)
		{
			double time = points.Top.Time;
			_ionoPeaks.Add(new IonoPeak
			{
				Mass = mass,
				Points = points,
			});

			MinTime = Math.Min(time, MinTime);
			MaxTime = Math.Max(time, MaxTime);

            // The intensity is read from the sample at the peak top time, not the peak height.
            int timeIndex = samples.TimeToIndex(time, false);
            double intensiv = samples.Data[timeIndex];

			_sourcePoints.Add(new PointD(mass, intensiv));
			_max = Math.Max(_max, intensiv);
		}

		/// <summary>
		/// Scales intensities to 0..999 relative to the maximum, sorts by mass and rounds masses;
		/// e.g. Y 50 with max 200 gives 249, mass 43.5 gives 44.
		/// </summary>
		public void Normalize()
		{
			int count = _sourcePoints.Count;
			uint[] values = new uint[count];
			uint[] masses = new uint[count];

			int w = 0;
			foreach (PointD i in _sourcePoints.OrderBy(a => a.X))
			{
				// Truncating cast: points under 1/999 of the maximum become 0 and are dropped.
				uint iForv = (uint)(999 * (i.Y / _max));
				if (iForv == 0)
					continue;

				values[w] = iForv;
				masses[w] = (uint)Math.Round(i.X, MidpointRounding.AwayFromZero);
				w++;
				
			}

			// Arrays are trimmed to the kept points so Masses and Abound stay the same length.
			if (w != count)
			{
				Array.Resize(ref values, w);
				Array.Resize(ref masses, w);
				
			}

			Abound = values;
			Masses = masses;
			
			// Source points are consumed; calling Normalize again yields empty arrays.
			_sourcePoints.Clear();
		}

		/// <summary>
		/// Исходные значения масс спектра. Массы не округлены. После вызова Normalize становится пустым и в Massesи Abound записываются значения.
		/// </summary>
		public List<PointD> SourcePoints
		{
			get
			{
				return _sourcePoints;
			}
			set
			{
				_sourcePoints = value;
			}
		}

		/// <summary>
		/// Очистить список исходных масс спектра
		/// </summary>
		private void ClearSourcePoints()
		{
			if (object.ReferenceEquals(_sourcePoints, null))
			{
				_sourcePoints = new List<PointD>();
			}
			else
			{
				_sourcePoints.Clear();
			}
			// Reset so the next maximum comes only from the new spectrum.
			_max = double.MinValue;
			Abound = new uint[0];
			Masses = new uint[0];
			
		}

		/// <summary>
		/// Задать спектр
		/// </summary>
		/// <param name="points">Координаты спектра</param>
		public void SetSpectr(IEnumerable<SpectrPoint> points)
		{
			ClearSourcePoints();
			if (object.ReferenceEquals(points, null))
				return;

			double y;
			foreach (SpectrPoint i in points)
			{
				y = i.Y;
				// Negative intensities are skipped; they would give wrong scaling.
				if (y < 0)
					continue;

				_max = Math.Max(y, _max);
				_sourcePoints.Add(new PointD(i.X, y));
			}
			Normalize();
		}

		/// <summary>
		/// Максимальая интенсивность массы. Сериализуемое свойство для использования внутри Triangle
		/// </summary>
		[DataMember(Name = "Max")]
		public double Max
		{
			get
			{
				return _max;
			}
			set
			{
				_max = value;
			}
		}

		public SpectrResultInfo Info { get; set; }

		/// <summary>
		/// Компоненты. Сериализуемое свойство для использования внутри Triangle
		/// </summary>
		[DataMember(Name = "Comp")]
		public List<NISTComponent> Components
		{
			get
			{
				return _components;
			}
			set
			{
				_components = value;
				// Keeps Candidate consistent whichever of Components or CandidateNumber is
				// deserialised last.
				SetupCandidate();
			}
		}

		/// <summary>
		/// Индекс выбранного кандидата
		/// </summary>
		[DataMember(Name = "C")]
		public int CandidateNumber
		{
			get
			{
				return _candidateNumber;
			}
			set
			{
				_candidateNumber = value;
				SetupCandidate();
			}
		}

		/// <summary>
		/// Обновить свойство Candidate
		/// </summary>
		public void SetupCandidate()
		{
			List<NISTComponent> components = Components;
			// With no components Candidate keeps its previous value and no notification is raised.
			if (object.ReferenceEquals(components, null))
				return;

			int candidateNumber = _candidateNumber;
			// An out-of-range index gives a null candidate rather than an exception.
			_candidate = candidateNumber < 0 || candidateNumber >= components.Count ? null : components[candidateNumber];

			// Сообщить подписчикам, что изменилось значение свойства Candidate
			OnPropertyChanged(CandidateStr);
		}

		/// <summary>
		/// Выбранный компонент в списке компонентов. Несериализуемое свойство, сериализуются CandidateNumber и Components.
		/// </summary>
		public NISTComponent Candidate
		{
			get
			{
				return _candidate;
			}
		}

		/// <summary>
		/// Массы. Сериализуемое свойство для использования внутри Triangle.
		/// </summary>
		[DataMember(Name = "M")]
        public uint[] Masses { get; set; }

		/// <summary>
		/// Абоунсы. Сериализуемое свойство для использования внутри Triangle.
		/// </summary>
		[DataMember(Name = "A")]
        public uint[] Abound { get;  set; }

		/// <summary>
		/// Время наименьшего пика. Сериализуемое свойство для использования внутри Triangle.
		/// </summary>
		[DataMember(Name = "MinT")]
		public double MinTime { get; set; }

		/// <summary>
		/// Время наибольшего пика. Сериализуемое свойство для использования внутри Triangle. 
		/// </summary>
		[DataMember(Name = "MaxT")]
        public double MaxTime { get; set; }

        /// <summary>
        /// Время репера. Сериализуемое свойство для использования внутри Triangle.
        /// </summary>
		[DataMember(Name = "RT")]
        public double ReperTime { get; set; }

        /// <summary>
        /// Левая точка начала базовой линии пика. Сериализуемое свойство для использования внутри Triangle.
        /// </summary>
		[DataMember(Name = "LE")]
        public double Left { get; set; }

        /// <summary>
        /// Правая точка начала базовой линии пика. Сериализуемое свойство для использования внутри Triangle.
        /// </summary>
		[DataMember(Name = "RI")]
        public double Right { get; set; }

		/// <summary>
		/// Высота репера. Сериализуемое свойство для использования внутри Triangle.
		/// </summary>
		[DataMember(Name = "RH")]
        public double ReperHeight { get; set; }

		[DataMember(Name = "RM")]
        public int ReperMass { get; set; }

		[DataMember(Name = "RW")]
		public double ReperWidth { get; set; }

		public override string ToString()
		{
			// Current culture formatting; the count is the number of appended ion peaks.
			return string.Format(@"{0} - {1} ({2})", MinTime, MaxTime, _ionoPeaks.Count);
		}
	}

    [DataContract]
    public class SpectrResultInfo
    {
        /// <summary>
        /// Signal starts with -1 markers meaning unset; Noise starts empty so GetText can enumerate
        /// it.
        /// </summary>
        public static SpectrResultInfo Create()
        {
            return new SpectrResultInfo()
            {
                Signal = SpectrInfo.Create(),
                Noise = new List<SpectrInfo>(),
            };
        }

        /// <summary>
        /// Информация о диапазоне сигнала, по которому выполняется идентификация
        /// </summary>
        [DataMember(Name="S")]
        public SpectrInfo Signal { get; set; }

        /// <summary>
        /// Диапазоны шума, вычтенные из сигнала
        /// </summary>
        [DataMember(Name = "N")]
        public List<SpectrInfo> Noise { get; set; }

        public static string GetText(SpectrResultInfo info)
        {
            if (object.ReferenceEquals(info, null))
                return null;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            SpectrResultInfo r = info;

            char s = Utils.NBSP;
            sb.Append( string.Format( Resources.SpectrResultInfo_GetText_Пик__0_, s) );

            sb.Append(SpectrInfo.GetText(r.Signal));

            List<SpectrInfo> noises = r.Noise;

            // Noise must not be null here; a deserialised object without it would throw.
            if (noises.Any())
            {
                sb.Append(string.Format(Resources.SpectrResultInfo_GetText__Вычтен_0_шум__0_, s) );
                foreach (SpectrInfo si in noises)
                {
                    sb.Append(SpectrInfo.GetText(si));
                    sb.Append(", ");
                }

                // Removes the trailing ", " separator appended after the last noise range.
                sb.Length -= 2;
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Информация узла спектра
    /// </summary>
    [DataContract]
    public class SpectrInfo
    {
        public static SpectrInfo Create()
        {
            return new SpectrInfo()
            {
                TimeStart = -1,
                TimeEnd = -1,
                StartScanNumber = -1,
                EndScanNumber = -1
            };
        }

        public static string GetText(SpectrInfo spectrInfo)
        {
            SpectrInfo si = spectrInfo;

            char s = Utils.NBSP;
            string min = Resources.SpectrInfo_GetText_мин;
            string scan = Resources.SpectrInfo_GetText_скан;

            // A single scan prints one time and scan number; otherwise both ends are shown.
            if (si.IsSingle)
            {
                // Invariant culture keeps the decimal point independent of the UI locale; e.g.
                // 12.345 becomes 12.35.
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F2}{2}{3}{2}({4}{2}#{1})",
                    si.TimeStart, si.StartScanNumber, s, min, scan
                );
            }
            else
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F2}{4}-{4}{1:F2}{4}{5}{4}({6}{4}#{2}{4}-{4}#{3})", 
                    si.TimeStart, si.TimeEnd, si.StartScanNumber, si.EndScanNumber, s, min, scan
                );
            }
        }

        public SpectrInfo()
        {

        }

        /// <summary>
        /// Copies all four fields; info must not be null.
        /// </summary>
        public SpectrInfo(SpectrInfo info)
        {
            StartScanNumber = info.StartScanNumber;
            EndScanNumber = info.EndScanNumber;
            TimeStart = info.TimeStart;
            TimeEnd = info.TimeEnd;
        }

        /// <summary>
		/// Номер сканера - начало пика
		/// </summary>
		[DataMember(Name="SSN")]
        public int StartScanNumber { get; set; }

        /// <summary>
		/// Номер сканера - конец пика
		/// </summary>
        [DataMember(Name="ESN")]
		public int EndScanNumber { get; set; }

		/// <summary>
		/// Время сканнера - начало пика
		/// </summary>
        [DataMember(Name = "TS")]
        public double TimeStart { get; set; }

		/// <summary>
		/// Время сканнера - конец пика
		/// </summary>
        [DataMember(Name = "TE")]
        public double TimeEnd { get; set; }

        public bool IsSingle
        {
            get
            {
                // Compares scan numbers only; times are not checked.
                return StartScanNumber == EndScanNumber;
            }
        }

        public void SetNumberTime(int scanNumber,double time)
        {
            StartScanNumber = EndScanNumber = scanNumber;
            TimeStart = TimeEnd = time;
        }
    }
}
