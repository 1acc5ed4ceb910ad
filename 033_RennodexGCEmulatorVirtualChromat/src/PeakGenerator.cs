using Rennodex.GCEmulator.VirtualChromatograph.Helpers;
using Rennodex.GCEmulator.VirtualChromatograph.ParamsInfo;
using Rennodex.Panel.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Rennodex.GCEmulator.VirtualChromatograph
{
	/// <summary>
	/// Генератор аналитического сигнала эмулятора — набор пиков Гаусса плюс линейный шум,
	/// за счёт чего получается уникальный сигнал (пики и фон) для каждого детектора/канала.
	/// Детерминированных цифровых детекторов (например, спектральных) не касается
	/// — у них сигнал формируется другим способом.
	/// </summary>
	[Serializable]
	public class PeakGenerator
	{
		/// <summary>
		/// Upper bound on baseline point time; points outside 0..MaxBaseLineTime or with NaN time
		/// are dropped by Normalize rather than clamped.
		/// </summary>
		public const double MaxBaseLineTime = 100000d;
		private const string ElementName = "PeakGenerator";
		private const string PeakElementName = "SignalPeak";
		private const string BaseLineElementName = "BaseLinePoint";

		public double Noise { get; set; }
		public List<SignalPeak> Peaks { get; set; }

		/// <summary>
		/// Линейный базовый фон — опорные точки (время × уровень), по ним
		/// интерполируется BaseLineAt. Пусто — фон нулевой. Как и пики, редактируется пользователем.
		/// </summary>
		public List<BaseLinePoint> BaseLine { get; set; }

		public PeakGenerator()
		{
			Peaks = new List<SignalPeak>();
			BaseLine = new List<BaseLinePoint>();
		}

		/// <summary>
		/// Нужен ли этому устройству аналитический сигнал — у детектора есть интегрируемый
		/// параметр (например, цифровой спектральный здесь не попадает).
		/// </summary>
		public static bool HasSignal(DeviceInfoWrapper info)
		{
			// The photodiode array detector is excluded by id even if it has integrable
			// parameters; a detector with no integrable parameter also gets no signal.
			return info.Id != "OKFHPLCPhotoDiodeArrayDetector"
				&& info.DeviceInfo != null
				&& info.DeviceInfo.Category == DeviceCategory.Detector
				&& info.ParamInfos.Any(i => i.Integrable);
		}

		/// <summary>
		/// Генератор по умолчанию для детектора с заданным номером: пресет, если для него
		/// определён профиль сигнала (см. <see cref="SignalChannel.GetChannel(string, int)"/>),
		/// иначе — генератор без пиков и фона.
		/// </summary>
		public static PeakGenerator CreateDefault(string detectorId, int number)
		{
			return FromPreset(SignalChannel.GetChannel(detectorId, number));
		}

		/// <summary>
		/// Генератор, заданный прямо текущим пресетом — тот же вид у предварительного
		/// просмотра и у фактической симуляции. Пики получают пустое имя.
		/// </summary>
		public static PeakGenerator FromPreset(PresetChannel channel)
		{
			return new PeakGenerator
			{
				Noise = channel.Noise,
				Peaks = (channel.Peaks ?? new List<GaussPeak>())
					.Where(p => p != null)
					.Select(p => new SignalPeak
					{
						Name = string.Empty,
						Retention = p.Retention,
						Height = p.Height,
						WidthLeft = p.WidthLeft,
						WidthRight = p.WidthRight ?? p.WidthLeft
					})
					.ToList(),
				BaseLine = (channel.BaseLinePoints ?? new List<BaseLinePoint>())
					.Where(p => p != null).Select(p => new BaseLinePoint { X = p.X, Y = p.Y }).ToList()
			}.Normalize();
		}

		/// <summary>
		/// Приводит генератор к корректному виду — чтобы и ручная правка, и чтение из файла
		/// не наполняли симуляцию отсутствующими именами, отрицательными или бесконечными
		/// значениями, NaN.
		/// Вернёт сам себя (цепочка).
		/// </summary>
		public PeakGenerator Normalize()
		{
			// NaN or infinite noise becomes 0; negative noise keeps its magnitude, so -0.5 becomes
			// 0.5.
			Noise = Math.Abs(Finite(Noise));
			Peaks = (Peaks ?? new List<SignalPeak>()).Where(p => p != null).ToList();
			foreach (var peak in Peaks)
			{
				peak.Name = peak.Name ?? string.Empty;
				// Retention and widths are clamped to zero or more, while Height keeps its sign,
				// so negative peaks stay allowed.
				peak.Retention = Math.Max(0, Finite(peak.Retention));
				peak.Height = Finite(peak.Height);
				peak.WidthLeft = Math.Max(0, Finite(peak.WidthLeft));
				peak.WidthRight = Math.Max(0, Finite(peak.WidthRight));
			}
			// Baseline points are copied, filtered and sorted by time, which BaseLineAt relies on
			// for its left-to-right search; a point at X = 100001 is dropped.
			BaseLine = (BaseLine ?? new List<BaseLinePoint>()).Where(p => p != null
					&& !double.IsNaN(p.X) && p.X >= 0 && p.X <= MaxBaseLineTime)
				.Select(p => new BaseLinePoint { X = p.X, Y = Finite(p.Y) })
				.OrderBy(p => p.X).ToList();
			return this;
		}

		private static double Finite(double value)
		{
			return double.IsNaN(value) || double.IsInfinity(value) ? 0 : value;
		}

		/// <summary>
		/// Базовый линейный фон в заданный момент — интерполяция по опорным точкам
		/// (вне их диапазона — постоянно крайнее значение). Точек нет — 0.
		/// </summary>
		public double BaseLineAt(double time)
		{
			var line = BaseLine;
			// Without points the baseline is flat zero; before the first point and after the last
			// the edge level holds.
			if (line.Count == 0) { return 0; }
			if (time <= line[0].X) { return line[0].Y; }
			for (int i = 1; i < line.Count; i++)
			{
				if (time <= line[i].X)
				{
					var a = line[i - 1];
					var b = line[i];
					// Two points with the same time would divide by zero, so the later level is
					// taken instead.
					if (b.X <= a.X) { return b.Y; }
					// Linear interpolation: with points (0, 1) and (10, 3), time 5 gives 1 + 2 * 5
					// / 10 = 2.
					return a.Y + ((b.Y - a.Y) * (time - a.X) / (b.X - a.X));
				}
			}
			return line[line.Count - 1].Y;
		}

		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(ElementName);
			// Numbers are written round-trip ("R") in invariant culture so Read restores the same
			// double regardless of the machine locale.
			writer.WriteAttributeString("Noise", ToString(Noise));
			foreach (var peak in Peaks)
			{
				writer.WriteStartElement(PeakElementName);
				writer.WriteAttributeString("Name", peak.Name ?? string.Empty);
				writer.WriteAttributeString("Retention", ToString(peak.Retention));
				writer.WriteAttributeString("Height", ToString(peak.Height));
				writer.WriteAttributeString("WidthLeft", ToString(peak.WidthLeft));
				writer.WriteAttributeString("WidthRight", ToString(peak.WidthRight));
				writer.WriteEndElement();
			}
			foreach (var point in BaseLine)
			{
				writer.WriteStartElement(BaseLineElementName);
				writer.WriteAttributeString("Time", ToString(point.X));
				writer.WriteAttributeString("Level", ToString(point.Y));
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Called per XML element; returns false only for elements this class does not own. The
		/// PeakGenerator element must come before its peaks and baseline points.
		/// </summary>
		public static bool Read(XmlReader reader, Device device)
		{
			switch (reader.Name)
			{
				case ElementName:
					// Each PeakGenerator element replaces the device's generator, so peaks and
					// points read earlier are discarded.
					device.PeakGenerator = new PeakGenerator { Noise = ReadDouble(reader, "Noise", 0) }.Normalize();
					return true;
				case PeakElementName:
					// A peak or point with no preceding PeakGenerator element is consumed but
					// ignored.
					if (device.PeakGenerator == null) { return true; }
					// A missing left width defaults to 3, and a missing right width copies the
					// left one.
					var widthLeft = ReadDouble(reader, "WidthLeft", 3);
					device.PeakGenerator.Peaks.Add(new SignalPeak
					{
						Name = reader.GetAttribute("Name") ?? string.Empty,
						Retention = ReadDouble(reader, "Retention", 0),
						Height = ReadDouble(reader, "Height", 0),
						WidthLeft = widthLeft,
						WidthRight = ReadDouble(reader, "WidthRight", widthLeft)
					});
					// Normalize runs after every added element so the lists stay sorted and
					// clamped while reading proceeds.
					device.PeakGenerator.Normalize();
					return true;
				case BaseLineElementName:
					if (device.PeakGenerator == null) { return true; }
					device.PeakGenerator.BaseLine.Add(new BaseLinePoint
					{
						X = ReadDouble(reader, "Time", 0),
						Y = ReadDouble(reader, "Level", 0)
					});
					device.PeakGenerator.Normalize();
					return true;
			}
			return false;
		}

		private static double ReadDouble(XmlReader reader, string name, double defaultValue)
		{
			double value;
			// An absent or unparsable attribute yields the default instead of failing the whole
			// load.
			return double.TryParse(reader.GetAttribute(name), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		private static string ToString(double value)
		{
			return value.ToString("R", CultureInfo.InvariantCulture);
		}
	}
}
