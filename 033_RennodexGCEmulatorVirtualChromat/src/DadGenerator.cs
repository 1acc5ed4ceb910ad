/*
 * Models a diode-array detector: a wavelength grid (StartScan, EndScan, CountPerScan), baseline
 * noise and drift, and a list of spectral components. Normalize clamps every field into a usable
 * range and runs after each construction path, so consumers can rely on at least two grid points
 * and positive widths. UpdateParams pushes the grid into device parameters, and WithGridOf reads
 * it back, returning a new instance only when something changed. Write and Read persist the model
 * as XML. Read needs the generator element before its component elements, because components are
 * appended to the generator already stored on the device.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Rennodex.GCEmulator.VirtualChromatograph
{
    /// <summary>
    /// Компонент УФ-спектра модуля DAD. Band - ширина полосы поглощения по половине высоты (FWHM).
    /// </summary>
    [Serializable]
    public class DadComponent
    {
        /// <summary>
        /// None of these are checked when set. Normalize later replaces a null Name with empty,
        /// keeps Retention non-negative, Width at least 0.1 and Band at least 1, and turns NaN or
        /// infinity into 0.
        /// </summary>
        public string Name { get; set; }
        public double Retention { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public double WaveLength { get; set; }
        public double Band { get; set; }
    }

    /// <summary>
    /// Модель данных фотодиодной матрицы (модуль DAD): сетка длин волн и набор компонентов спектра.
    /// </summary>
    [Serializable]
    public class DadGenerator
    {
        public const string DeviceId = "OKFHPLCPhotoDiodeArrayDetector";
        public const string SignalParamId = "PdaAbsorbance";
        public const string FrequencyParamId = "SamplingFrequency";
        /// <summary>
        /// The three grid ids also serve as XML attribute names in Write and Read, so renaming one
        /// changes both the device parameter and the stored file.
        /// </summary>
        public const string CountPerScanParamId = "CountPerScan";
        public const string StartScanParamId = "StartScan";
        public const string EndScanParamId = "EndScan";

        /// <summary>
        /// Normalize keeps StartScan at most MaxWaveLength - 1, so there is always room for EndScan
        /// to be at least one unit greater.
        /// </summary>
        public const int MinWaveLength = 190;
        public const int MaxWaveLength = 950;
        public const int MinCountPerScan = 2;
        public const int MaxCountPerScan = 4096;
        public const int DefaultFrequencyIndex = 3;

        private const string ElementName = "DadGenerator";
        private const string ComponentElementName = "DadComponent";

        public int StartScan { get; set; }
        public int EndScan { get; set; }
        public int CountPerScan { get; set; }
        /// <summary>
        /// Normalize stores the absolute value; the signal channel uses it as the noise range.
        /// </summary>
        public double Noise { get; set; }
        /// <summary>
        /// Дрейф базовой линии в минуту.
        /// </summary>
        public double Drift { get; set; }
        /// <summary>
        /// Normalize replaces this list with a filtered copy, so a reference to the old list held
        /// elsewhere stops tracking the model.
        /// </summary>
        public List<DadComponent> Components { get; set; }

        /// <summary>
        /// The defaults give a 190..600 grid with 206 points, which is a 2-unit step. Range checks
        /// are left to Normalize, not the constructor.
        /// </summary>
        public DadGenerator()
        {
            StartScan = MinWaveLength;
            EndScan = 600;
            CountPerScan = 206;
            Noise = 0.05;
            Components = new List<DadComponent>();
        }

        /// <summary>
        /// Spacing between neighbouring grid points: for 190..600 with 206 points, (600 - 190) /
        /// 205 = 2. The zero branch matters only before Normalize, which keeps CountPerScan at 2 or
        /// more.
        /// </summary>
        public double Step => CountPerScan > 1 ? (double)(EndScan - StartScan) / (CountPerScan - 1) : 0;

        /// <summary>
        /// Sample model with five components. Retention and Width shape each chromatographic peak,
        /// while WaveLength, Band and Height shape its spectrum.
        /// </summary>
        public static DadGenerator CreateDefault()
            => new DadGenerator
            {
                Components =
                {
                    new DadComponent { Name = "Урацил",     Retention = 0.9, Height = 60,  Width = 8,  WaveLength = 258, Band = 40 },
                    new DadComponent { Name = "Кофеин",     Retention = 1.8, Height = 250, Width = 10, WaveLength = 273, Band = 30 },
                    new DadComponent { Name = "Ацетофенон", Retention = 3.2, Height = 180, Width = 12, WaveLength = 245, Band = 25 },
                    new DadComponent { Name = "Нафталин",   Retention = 5.0, Height = 300, Width = 14, WaveLength = 220, Band = 18 },
                    new DadComponent { Name = "Антрацен",   Retention = 7.0, Height = 220, Width = 16, WaveLength = 252, Band = 15 }
                }
            }.Normalize();

        /// <summary>
        /// Mutates this instance and returns it, so it can be chained after an object initializer.
        /// EndScan is clamped after StartScan so its lower bound uses the corrected start. For
        /// example, StartScan 1000 and EndScan 500 become 949 and 950.
        /// </summary>
        public DadGenerator Normalize()
        {
            StartScan = Math.Max(MinWaveLength, Math.Min(MaxWaveLength - 1, StartScan));
            EndScan = Math.Max(StartScan + 1, Math.Min(MaxWaveLength, EndScan));
            CountPerScan = Math.Max(MinCountPerScan, Math.Min(MaxCountPerScan, CountPerScan));
            Noise = Math.Abs(Finite(Noise));
            Drift = Finite(Drift);
            // Null entries are dropped and a new list is built, so a null Components becomes empty
            // instead of failing in the loop below.
            Components = (Components ?? new List<DadComponent>()).Where(c => c != null).ToList();
            foreach (var c in Components)
            {
                c.Name = c.Name ?? string.Empty;
                c.Retention = Math.Max(0, Finite(c.Retention));
                c.Height = Finite(c.Height);
                c.Width = Math.Max(0.1, Finite(c.Width));
                c.WaveLength = Finite(c.WaveLength);
                c.Band = Math.Max(1, Finite(c.Band));
            }
            return this;
        }

        /// <summary>
        /// Maps NaN and both infinities to 0, so the Math.Max and Math.Min clamps never pass them
        /// on.
        /// </summary>
        private static double Finite(double value)
            => double.IsNaN(value) || double.IsInfinity(value) ? 0 : value;

        /// <summary>
        /// There is no bounds check on index: values outside 0..CountPerScan-1 extend the same
        /// line. Index 205 on the default grid gives 190 + 205 * 2 = 600.
        /// </summary>
        public double WaveLengthAt(int index) => StartScan + index * Step;

        /// <summary>
        /// Возвращает последний скан из сигнала модуля DAD.
        /// </summary>
        public static object LastScan(object signal, int countPerScan)
        {
            // The input is returned unchanged when it is not an array, when countPerScan is not
            // positive, or when it holds at most one scan.
            if (!(signal is Array array) || countPerScan <= 0 || array.Length <= countPerScan)
                return signal;
            // The copy keeps the source element type, so a float[] packet yields a float[] scan.
            // For example, 618 values with 206 per scan copies elements 412 to 617.
            var scan = Array.CreateInstance(array.GetType().GetElementType() ?? typeof(object), countPerScan);
            Array.Copy(array, array.Length - countPerScan, scan, 0, countPerScan);
            return scan;
        }

        /// <summary>
        /// Записывает сетку модели в параметры модуля DAD.
        /// </summary>
        public void UpdateParams(Device device, Action<Panel.Common.Param> add)
        {
            SetParam(device, CountPerScanParamId, CountPerScan, add);
            SetParam(device, StartScanParamId, StartScan, add);
            SetParam(device, EndScanParamId, EndScan, add);
        }

        /// <summary>
        /// Searches a snapshot of device.Params by param id. A missing param is built with this
        /// device's id and number, marked not wrong and tagged, and passed to add rather than
        /// inserted here. An existing one is assigned only when the boxed values differ, so
        /// unchanged grid values are not rewritten.
        /// </summary>
        private static void SetParam(Device device, string paramId, int value, Action<Panel.Common.Param> add)
        {
            var param = device.Params.ToArray().FirstOrDefault(p => p.Id.ParamId == paramId);
            if (param == null)
            {
                add(new Panel.Common.Param(device.Id.Id, device.Id.Number, paramId,
                    ParamsInfo.AvailableDevices.ParamInfos, null)
                { Measured = value, Wrong = false, Tag = true });
            }
            else if (!Equals(param.Measured, value))
                param.Measured = value;
        }

        /// <summary>
        /// True for exactly the three grid ids written by UpdateParams and read by WithGridOf.
        /// </summary>
        public static bool IsGridParam(string paramId)
            => paramId == CountPerScanParamId || paramId == StartScanParamId || paramId == EndScanParamId;

        /// <summary>
        /// Возвращает модель с сеткой из параметров устройства; при совпадении сетки
        /// возвращает текущую модель без копирования.
        /// </summary>
        public DadGenerator WithGridOf(Device device)
        {
            // Missing or unreadable parameters fall back to the current grid, so a device without
            // grid params yields the same three numbers and this very instance.
            var countPerScan = ReadParam(device, CountPerScanParamId, CountPerScan);
            var startScan = ReadParam(device, StartScanParamId, StartScan);
            var endScan = ReadParam(device, EndScanParamId, EndScan);
            // Returning the same reference matters: DadSignalChannel.Prepare compares generators
            // by reference and rebuilds its spectra only for a new instance.
            if (countPerScan == CountPerScan && startScan == StartScan && endScan == EndScan)
                return this;
            // The copy shares the DadComponent objects with this model; only the list is new.
            // Normalize then clamps the grid read from the device.
            return new DadGenerator
            {
                StartScan = startScan,
                EndScan = endScan,
                CountPerScan = countPerScan,
                Noise = Noise,
                Drift = Drift,
                Components = Components.ToList()
            }.Normalize();
        }

        /// <summary>
        /// Accepts any Measured value convertible to double with the invariant culture and rounds
        /// it to the nearest integer, so 205.6 becomes 206. A missing param, a null value or a
        /// format, cast or overflow error yields defaultValue.
        /// </summary>
        private static int ReadParam(Device device, string paramId, int defaultValue)
        {
            var param = device.Params.ToArray().FirstOrDefault(p => p.Id.ParamId == paramId);
            try
            {
                return param?.Measured == null ? defaultValue
                    : (int)Math.Round(Convert.ToDouble(param.Measured, CultureInfo.InvariantCulture));
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return defaultValue;
            }
        }

        public void Write(XmlWriter writer)
        {
            // Component elements are nested inside the generator element. Numbers use the
            // round-trip "R" format, so Read restores the same doubles.
            writer.WriteStartElement(ElementName);
            writer.WriteAttributeString(StartScanParamId, ToString(StartScan));
            writer.WriteAttributeString(EndScanParamId, ToString(EndScan));
            writer.WriteAttributeString(CountPerScanParamId, ToString(CountPerScan));
            writer.WriteAttributeString("Noise", ToString(Noise));
            writer.WriteAttributeString("Drift", ToString(Drift));
            foreach (var c in Components)
            {
                writer.WriteStartElement(ComponentElementName);
                writer.WriteAttributeString("Name", c.Name ?? string.Empty);
                writer.WriteAttributeString("Retention", ToString(c.Retention));
                writer.WriteAttributeString("Height", ToString(c.Height));
                writer.WriteAttributeString("Width", ToString(c.Width));
                writer.WriteAttributeString("WaveLength", ToString(c.WaveLength));
                writer.WriteAttributeString("Band", ToString(c.Band));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Читает элементы модели DAD и компонентов спектра; возвращает false,
        /// если элемент не относится к модели.
        /// </summary>
        public static bool Read(XmlReader reader, Device device)
        {
            // Looks only at the current element's name and attributes and does not move the
            // reader.
            switch (reader.Name)
            {
                case ElementName:
                    // The int cast truncates, so 600.9 reads as 600. Without a CountPerScan
                    // attribute, the count is derived from a Step attribute (at least 1, default
                    // 2): 190..600 with step 2 gives floor(410 / 2) + 1 = 206.
                    var startScan = (int)ReadDouble(reader, StartScanParamId, MinWaveLength);
                    var endScan = (int)ReadDouble(reader, EndScanParamId, 600);
                    var step = Math.Max(1, ReadDouble(reader, "Step", 2));
                    // Replaces any generator already on the device, so components read before this
                    // element are discarded.
                    device.DadGenerator = new DadGenerator
                    {
                        StartScan = startScan,
                        EndScan = endScan,
                        CountPerScan = (int)ReadDouble(reader, CountPerScanParamId,
                            Math.Floor(Math.Max(0, endScan - startScan) / step) + 1),
                        Noise = ReadDouble(reader, "Noise", 0),
                        Drift = ReadDouble(reader, "Drift", 0)
                    }.Normalize();
                    return true;
                case ComponentElementName:
                    // A component that arrives before its generator element is consumed but
                    // dropped.
                    if (device.DadGenerator == null)
                        return true;
                    // Missing attributes take defaults: width 1, wavelength 254, band 20, and 0
                    // for retention and height.
                    device.DadGenerator.Components.Add(new DadComponent
                    {
                        Name = reader.GetAttribute("Name") ?? string.Empty,
                        Retention = ReadDouble(reader, "Retention", 0),
                        Height = ReadDouble(reader, "Height", 0),
                        Width = ReadDouble(reader, "Width", 1),
                        WaveLength = ReadDouble(reader, "WaveLength", 254),
                        Band = ReadDouble(reader, "Band", 20)
                    });
                    // Normalize runs after every component, so the model stays within its ranges
                    // even if reading stops partway.
                    device.DadGenerator.Normalize();
                    return true;
            }
            // false tells the caller the element belongs to something else.
            return false;
        }

        /// <summary>
        /// An absent or unparsable attribute gives defaultValue. Parsing uses the invariant
        /// culture, matching ToString below.
        /// </summary>
        private static double ReadDouble(XmlReader reader, string name, double defaultValue)
            => double.TryParse(reader.GetAttribute(name), NumberStyles.Float, CultureInfo.InvariantCulture, out var value)
                ? value : defaultValue;

        private static string ToString(double value) => value.ToString("R", CultureInfo.InvariantCulture);
    }
}
