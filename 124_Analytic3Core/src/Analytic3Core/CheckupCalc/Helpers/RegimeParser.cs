/*
 * Reads the gas-control settings stored in a chromatogram's instrument XML and exposes them as an
 * enumerable of GasItem entries, each pairing a display name with a pressure. The first
 * GetEnumerator call builds the list: it tries the layout with a J section and falls back to the
 * GasControls/Method layout only when the first reader returns null. Both readers catch their own
 * exceptions and return null, so a malformed document yields an empty sequence rather than an
 * exception. A non-null result is cached for the life of the parser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Rennodex.Chromatogram.Model;

namespace Analytic3Core.CheckupCalc.Helpers
{
    public class RegimeParser : IEnumerable<GasItem>
    {
        /// <summary>
        /// Source of the InstrumentXml read on first enumeration; the constructor stores the
        /// reference without checking it.
        /// </summary>
        private readonly Chromatogram _chromatogram;
        /// <summary>
        /// Cached result of GetDpcs; it stays null until a reader returns a list, so a failed read
        /// is tried again on the next enumeration.
        /// </summary>
        private IEnumerable<GasItem> _dpcs;

        public RegimeParser(Chromatogram chromatogram)
        {
            _chromatogram = chromatogram;
        }

        /// <summary>
        /// Получение текущей газовой платы.
        /// </summary>
        /// <returns></returns>
        private List<GasItem> GetDpcs()
        {
            // The fallback happens only on null: if the J section exists but none of its children
            // is usable, the empty list is returned and the second layout is never tried.
            return GetDpcsFromPm3() ?? GetDpcsFromPm2();
        }

        /// <summary>
        /// Получение текущей газовой платы Milichrom-3.
        /// </summary>
        /// <returns></returns>
        private List<GasItem> GetDpcsFromPm3()
        {
            try
            {
                var list = new List<GasItem>();
                //Получаем узел J
                var jSection = XElement.Parse(_chromatogram.InstrumentXml).Element("J");
                // Without a J section this reader does not apply, and null lets GetDpcs try the
                // other reader.
                if (jSection == null)
                {
                    return null;
                }

                //Проходим по всем каментам
                foreach (var camrXml in jSection.Elements())
                {
                    //Получаем конфиг камина
                    var cameraConfig = camrXml.Element("GCA") != null ? camrXml.Element("GCA").Element("Config") : null;
                    // Each child needs GCA/Config with a Value1 attribute for the gas name and
                    // GCAIsoBar/Regime with Value1 for the pressure; a child missing any of these
                    // is skipped rather than failing the whole list.
                    if (cameraConfig == null)
                    {
                        continue;
                    }

                    //Получаем имя газа
                    var gasNameAttribute = cameraConfig.Attribute("Value1");
                    if (gasNameAttribute == null)
                    {
                        continue;
                    }

                    var gasName = gasNameAttribute.Value;

                    //Получаем значение изобары
                    var isoBarParameter = camrXml.Element("GCAIsoBar") != null ? camrXml.Element("GCAIsoBar").Element("Regime") : null;
                    if (isoBarParameter == null)
                    {
                        continue;
                    }

                    var isoBarValueAttribute = isoBarParameter.Attribute("Value1");
                    if (isoBarValueAttribute == null)
                    {
                        continue;
                    }

                    // Commas become dots and the text is parsed with the invariant culture, so
                    // "1,5" and "1.5" both give 1.5 whatever the machine's locale; an unparsable
                    // value throws and the catch below discards the whole list.
                    var isoBarValue = Convert.ToDouble(isoBarValueAttribute.Value.Replace(",", "."), CultureInfo.InvariantCulture);

                    // The gas name is placed into the item name.
                    list.Add(new GasItem
                                 {
                                     Name = string.Format("Resources.GasControl {0}", gasName),
                                     Pressure = isoBarValue
                                 });
                }

                return list;
            }
            catch
            {
                // Any exception, including an XML parse error, makes this reader report null so
                // that the other layout is tried.
                return null;
            }
        }

        /// <summary>
        /// Получение текущей газовой платы Analytic-2.
        /// </summary>
        /// <returns></returns>
        private List<GasItem> GetDpcsFromPm2()
        {
            try
            {
                // Both GasControls and Method/Gases must be present; the id of each GasControls
                // child is used as a position among the Gases children.
                var analyticXml = XElement.Parse(_chromatogram.InstrumentXml);
                var gasControlSection = analyticXml.Element("GasControls");
                if (gasControlSection == null)
                {
                    return null;
                }

                var methodSection = analyticXml.Element("Method");
                if (methodSection == null)
                {
                    return null;
                }

                var gasesSection = methodSection.Element("Gases");
                if (gasesSection == null)
                {
                    return null;
                }

                var gasesConfig = gasesSection.Elements();

                var list = new List<GasItem>();
                foreach (var gasXml in gasControlSection.Elements())
                {
                    var gasModeField = gasXml.Element("GasMode");
                    if (gasModeField == null)
                    {
                        continue;
                    }

                    var idAttribute = gasXml.Attribute("id");
                    if (idAttribute == null)
                    {
                        continue;
                    }

                    int gasIndex;
                    if (!(int.TryParse(idAttribute.Value, out gasIndex)))
                    {
                        continue;
                    }

                    // For ids 1 and 3 the entry is kept only when GasMode is 3; other ids pass
                    // this check whatever their mode. A non-numeric GasMode throws here and the
                    // outer catch returns null for the whole board.
                    if (!(gasIndex != 1 && gasIndex != 3 || Convert.ToInt32(gasModeField.Value) == 3))
                    {
                        continue;
                    }

                    //Проверка для обратной совместимости.
                    if (!(gasIndex == 1 && gasIndex == 3 || Convert.ToInt32(gasModeField.Value) != 1))
                    {
                        continue;
                    }

                    // ElementAt is zero-based and throws when the id is past the last Gases child,
                    // so an out-of-range id ends the whole read with null rather than reaching the
                    // null check.
                    var config = gasesConfig.ElementAt(gasIndex);
                    if (config == null)
                    {
                        continue;
                    }

                    var isolines = config.Element("Isolines");
                    if (isolines == null)
                    {
                        continue;
                    }

                    // Only the first isoline supplies the pressure; an empty Isolines element
                    // throws here and also ends the read through the outer catch.
                    var firstPressureSection = isolines.Elements().ElementAt(0);
                    if (firstPressureSection == null)
                    {
                        continue;
                    }

                    var valueField = firstPressureSection.Element("Value");
                    if (valueField == null)
                    {
                        continue;
                    }

                    try
                    {
                        // The name carries the id plus one, so id 0 is shown as 1.
                        list.Add(new GasItem
                                     {
                                         Name = string.Format("Resources.GasControl {0}", gasIndex + 1),
                                         Pressure = Convert.ToDouble(valueField.Value)
                                     });
                    }
                    catch
                    {
                        // ignored
                    }
                }

                return list;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public IEnumerator<GasItem> GetEnumerator()
        {
            // Loaded on the first enumeration; later calls reuse the same list, so changes made to
            // InstrumentXml after that are not seen.
            if (_dpcs == null)
            {
                _dpcs = GetDpcs();
            }

            if (_dpcs != null)
            {
                return _dpcs.GetEnumerator();
            }

            // When both readers returned null the caller still gets a valid, empty enumerator.
            return new List<GasItem>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
