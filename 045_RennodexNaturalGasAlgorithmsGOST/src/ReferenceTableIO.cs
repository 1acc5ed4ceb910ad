/*
 * Reads and writes the reference data file: a gzip-compressed XML document whose single root holds
 * Component elements with physical properties and Krit elements with measure values. Serialize
 * builds the whole XML in memory from both tables and pipes it through GZipStream into the file.
 * Deserialize inflates either the file or an embedded default resource into memory and parses only
 * one of the two tables, chosen by a flag. Element and attribute names are the ToString of the
 * private Nodes, Tags and Attr enums, and numbers are written and read with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.Properties;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.Source;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
    internal static class ReferenceTableIO
    {
        private const int OldVersion = 1;
        /// <summary>
        /// The lowest file version KritFromXmlDocument accepts.
        /// </summary>
        internal const int VersionWithKritTables = 2;
        /// <summary>
        /// The version ToXmlDocument writes and the lowest that FromXmlDocument accepts, so a file
        /// written here passes both version checks.
        /// </summary>
        internal const int VersionWithCriticalParams = 3;
        /// <summary>
        /// Thrown when the root element has the wrong name or when a required tag is not found
        /// exactly once.
        /// </summary>
        private const string ErrorMessage = @"Файл справочных данных имеет неверный формат или версию.";

        public static string Extension { get { return "igc"; } }

        #region Serializing & deserializing

        /// <summary>
        /// Needs both ReferenceTable and KritTable to be set, since both are enumerated. An
        /// existing file at path is overwritten, because FileMode.Create truncates it.
        /// </summary>
        public static void Serialize(ReferenceKritTable table, string path)
        {
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // The nested using blocks dispose the GZipStream before the FileStream, so the
                // compressed tail is flushed into a file that is still open. leaveOpen is true, so
                // the outer using is what closes the file.
                using (var gzip = new GZipStream(stream, CompressionMode.Compress, true))
                {
                    // xml
                    using (var ms = new MemoryStream())
                    {
                        // AddToXmlDocument appends under doc.DocumentElement, so the root must
                        // already exist from ToXmlDocument before it runs.
                        var doc = ToXmlDocument(table.ReferenceTable);
                        AddToXmlDocument(doc, table.KritTable);
                        doc.Save(ms);
                        // doc.Save leaves the position at the end, and without rewinding the first
                        // Read would return 0 and nothing would be compressed.
                        ms.Seek(0, SeekOrigin.Begin);
                        // сжатие
                        var buffer = new byte[1024];
                        var readed = buffer.Length;
                        // The loop stops after the first read that does not fill the buffer. For
                        // 2500 bytes the reads give 1024, 1024 and 452. For exactly 2048 bytes a
                        // third read returns 0 and writes nothing.
                        while (readed == buffer.Length)
                        {
                            readed = ms.Read(buffer, 0, buffer.Length);
                            gzip.Write(buffer, 0, readed);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a ReferenceKritTable in which only one half is filled: components when
        /// parseComps is true, Krit entries otherwise. The other half is null.
        /// </summary>
        public static ReferenceKritTable Deserialize(string source, bool parseComps)
        {
            var doc = new XmlDocument();
            using (var ms = new MemoryStream())
            {
                // When source does not exist, the embedded Resources.DefaultReferences bytes are
                // read instead. File.Exists is also false for a null or malformed path, so such a
                // path falls back to the resource as well.
                Stream fs;
                // считывание файла либо из ресурсов
                if (!File.Exists(source)) 
                    fs = new MemoryStream(Resources.DefaultReferences, false);
                else fs = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read);

                // Disposes whichever stream was chosen above. GZipStream is opened with leaveOpen,
                // so this using closes the underlying source.
                using (var stream = fs)
                {
                    using (var gzip = new GZipStream(stream, CompressionMode.Decompress, true))
                    {
                        var buffer = new byte[1024];
                        var readed = buffer.Length;
                        // The loop ends only when GZipStream returns 0, since it may return fewer
                        // than 1024 bytes before the end of data.
                        while (readed > 0)
                        {
                            readed = gzip.Read(buffer, 0, buffer.Length);
                            ms.Write(buffer, 0, readed);
                        }
                    }
                }
                // Decompression leaves the position at the end of the data, so it is reset before
                // XmlDocument.Load reads it.
                ms.Seek(0, SeekOrigin.Begin);
                doc.Load(ms);
            }

            // Component parsing needs version 3 or later, while Krit parsing accepts version 2, so
            // an older file can still supply Krit data.
            return parseComps
                       ? new ReferenceKritTable(FromXmlDocument(doc), null)
                       : new ReferenceKritTable(null, KritFromXmlDocument(doc));
        }

        #region XML Serialization

        /// <summary>
        /// Builds a new document with the ReferenceTable root and a Version element, then one
        /// Component element per item, holding its name, aliases, molar mass, four temperature
        /// sections and the critical parameters.
        /// </summary>
        private static XmlDocument ToXmlDocument(ReferenceTable table)
        {
            var doc = new XmlDocument();

            // FromXmlDocument and KritFromXmlDocument reject any root not named ReferenceTable,
            // which is the ToString of this enum member.
            var root = AppendChild(doc, Nodes.ReferenceTable);
            // временная версия файла
            AppendChild(root, Tags.Version, VersionWithCriticalParams.ToString());

            foreach (var comp in table)
            {
                var compNode = AppendChild(root, Nodes.Component);
                AppendChild(compNode, Tags.Name, comp.Name);
                // Each alias becomes its own Alias element. The reader collects every Alias under
                // the component, so the order is kept and zero aliases is allowed.
                foreach (string alias in comp.Aliases)
                    AppendChild(compNode, Tags.Alias, alias);
                AppendChild(compNode, Tags.MolarMass, comp.MolarMass);
                var tempNode = AppendChild(compNode, Nodes.Temperature00);
                AppendChild(tempNode, Tags.CompressFactor, comp.CompressFactor00);
                AppendChild(tempNode, Tags.SummationFactor, comp.SummationFactor00);
                AppendChild(tempNode, Tags.QMolarSuperior, comp.QMolarSuperior00);
                AppendChild(tempNode, Tags.QMolarInferior, comp.QMolarInferior00);
                tempNode = AppendChild(compNode, Nodes.Temperature15);
                AppendChild(tempNode, Tags.CompressFactor, comp.CompressFactor15);
                AppendChild(tempNode, Tags.SummationFactor, comp.SummationFactor15);
                AppendChild(tempNode, Tags.QMolarSuperior, comp.QMolarSuperior15);
                AppendChild(tempNode, Tags.QMolarInferior, comp.QMolarInferior15);
                tempNode = AppendChild(compNode, Nodes.Temperature20);
                AppendChild(tempNode, Tags.CompressFactor, comp.CompressFactor20);
                AppendChild(tempNode, Tags.SummationFactor, comp.SummationFactor20);
                AppendChild(tempNode, Tags.QMolarSuperior, comp.QMolarSuperior20);
                AppendChild(tempNode, Tags.QMolarInferior, comp.QMolarInferior20);
                // The 25 degree section holds only the two heat values, and the reader expects
                // exactly these two there.
                tempNode = AppendChild(compNode, Nodes.Temperature25);
                AppendChild(tempNode, Tags.QMolarSuperior, comp.QMolarSuperior25);
                AppendChild(tempNode, Tags.QMolarInferior, comp.QMolarInferior25);
                // tempNode is reused for the critical parameters section, which the reader
                // requires at version 3.
                tempNode = AppendChild(compNode, Nodes.CriticalParams);
                AppendChild(tempNode, Tags.CriticalTemp, comp.CritTemperature);
                AppendChild(tempNode, Tags.CriticalPress, comp.CritPressure);
                AppendChild(tempNode, Tags.AcentricFactor, comp.AcentricFactor);
            }

            return doc;
        }

        /// <summary>
        /// Appends one Krit element per item under the existing root, so Krit elements sit
        /// alongside the Component elements.
        /// </summary>
        private static void AddToXmlDocument(XmlDocument doc, KritTable table)
        {
            var root = doc.DocumentElement;

            foreach (var kt in table)
            {
                var ktNode = AppendChild(root, Nodes.Krit);
                AppendChild(ktNode, Tags.KritName, kt.Name);
                // bool.ToString writes True or False, which GetBoolValue parses back.
                AppendChild(ktNode, Tags.IsCategory, kt.IsCategory);

                // The Values element is written even when kt.Values is null, so the file has an
                // empty Values. KritFromXmlDocument turns an empty list back into null, which
                // keeps the null through a round trip.
                var values = AppendChild(ktNode, Nodes.Values);
                if (kt.Values != null)
                {
                    // Each value becomes a Value element whose text is the measure count and whose
                    // four attributes hold the two probabilities and two digit counts.
                    foreach (var value in kt.Values)
                        AppendChild(values, Tags.Value, value.MeasureCount,
                            Attr.Prob95, value.Prob95, Attr.Prob99, value.Prob99,
                            Attr.Digits95, value.Digits95, Attr.Digits99, value.Digits99);
                }
            }
        }

        /// <summary>
        /// Rebuilds the component table and needs every scalar field present exactly once under its
        /// own component element. A missing or repeated one throws the format error.
        /// </summary>
        private static ReferenceTable FromXmlDocument(XmlDocument doc)
        {
            var root = doc.DocumentElement;
            if (!root.Name.Equals(Nodes.ReferenceTable.ToString()))
                throw new Exception(ErrorMessage);

            // GetElementsByTagName searches all descendants, so exactly one Version element must
            // exist anywhere in the document. Non-numeric text makes Convert.ToInt32 throw
            // FormatException.
            var version = Convert.ToInt32(GetStringValue(root, Tags.Version));
            // The exception carries the version number that was found, for the caller to inspect.
            if (version < VersionWithCriticalParams) throw new OldVersionException(version);

            var table = new ReferenceTable();
            // Component elements are found at any depth, in document order, which becomes the
            // order of the table.
            foreach (XmlNode compNode in GetNodes(root, Nodes.Component))
            {
                var element = compNode as XmlElement;
                var component = new ReferenceTableItem
                    {
                        Name = GetStringValue(element, Tags.Name), // название компонента
                        MolarMass = GetDoubleValue(element, Tags.MolarMass), // молярная масса компонента
                    };
                // имена-синонимы
                foreach (XmlNode alias in GetNodes(element, Tags.Alias))
                    component.Aliases.Add(alias.InnerText);
                // коэффициенты для компонента при 0C
                var node = GetElement(element, Nodes.Temperature00);
                // A component element missing any of these tags, or holding one twice, fails here
                // through GetElement.
                component.CompressFactor00 = GetDoubleValue(node, Tags.CompressFactor);
                component.SummationFactor00 = GetDoubleValue(node, Tags.SummationFactor);
                component.QMolarSuperior00 = GetDoubleValue(node, Tags.QMolarSuperior);
                component.QMolarInferior00 = GetDoubleValue(node, Tags.QMolarInferior);
                // коэффициенты для компонента при 15C
                node = GetElement(element, Nodes.Temperature15);
                component.CompressFactor15 = GetDoubleValue(node, Tags.CompressFactor);
                component.SummationFactor15 = GetDoubleValue(node, Tags.SummationFactor);
                component.QMolarSuperior15 = GetDoubleValue(node, Tags.QMolarSuperior);
                component.QMolarInferior15 = GetDoubleValue(node, Tags.QMolarInferior);
                // коэффициенты для компонента при 20C
                node = GetElement(element, Nodes.Temperature20);
                component.CompressFactor20 = GetDoubleValue(node, Tags.CompressFactor);
                component.SummationFactor20 = GetDoubleValue(node, Tags.SummationFactor);
                component.QMolarSuperior20 = GetDoubleValue(node, Tags.QMolarSuperior);
                component.QMolarInferior20 = GetDoubleValue(node, Tags.QMolarInferior);
                // коэффициенты для компонента при 25C
                node = GetElement(element, Nodes.Temperature25);
                component.QMolarSuperior25 = GetDoubleValue(node, Tags.QMolarSuperior);
                component.QMolarInferior25 = GetDoubleValue(node, Tags.QMolarInferior);
                // критические параметры
                node = GetElement(element, Nodes.CriticalParams);
                component.CritTemperature = GetDoubleValue(node, Tags.CriticalTemp);
                component.CritPressure = GetDoubleValue(node, Tags.CriticalPress);
                component.AcentricFactor = GetDoubleValue(node, Tags.AcentricFactor);
                
                table.Add(component);
            }
            return table;
        }

        /// <summary>
        /// Rebuilds the Krit table from every Krit element, and needs only version 2 or later.
        /// </summary>
        private static KritTable KritFromXmlDocument(XmlDocument doc)
        {
            var root = doc.DocumentElement;
            if (!root.Name.Equals(Nodes.ReferenceTable.ToString()))
                throw new Exception(ErrorMessage);

            var version = Convert.ToInt32(GetStringValue(root, Tags.Version));
            if (version < VersionWithKritTables) throw new OldVersionException(version);

            var table = new KritTable();
            foreach (XmlNode ktNode in GetNodes(root, Nodes.Krit))
            {
                var element = ktNode as XmlElement;
                var component = new KritTableItem
                    {
                        Name = GetStringValue(element, Tags.KritName),
                        IsCategory = GetBoolValue(element, Tags.IsCategory),
                        Values = new List<MeasureValue>(), 
                    };

                // значения контрольного числа в ГСО
                var valuesNode = GetElement(element, Nodes.Values);
                // Values must occur exactly once per Krit element, even when it is empty.
                var valuesElement = valuesNode as XmlElement;
                foreach (XmlNode valueNode in GetNodes(valuesElement, Tags.Value))
                {
                    var el = valueNode as XmlElement;
                    double prob95, prob99;
                    int digits95, digits99;
                    // For example, <Value Prob95="0.5" Prob99="0.7" Digits95="2"
                    // Digits99="3">4</Value> yields MeasureValue(4, 0.5, 0.7, 2, 3).
                    var measCount = GetUIntValue(el, out prob95, Attr.Prob95, out prob99, Attr.Prob99, out digits95, Attr.Digits95, out digits99, Attr.Digits99);
                    component.Values.Add(new MeasureValue(measCount, prob95, prob99, digits95, digits99));
                }

                // если для компонента не указаны значения контрольного числа в ГСО,
                // то считается, что он используется исключительно для определения формы газа
                if (component.Values.Count == 0) component.Values = null;

                table.Add(component);
            }
            return table;
        }

        private static void AppendChild(XmlNode node, Enum tag, double value)
        {
            AppendChild(node, tag, value.ToString("r", System.Globalization.CultureInfo.InvariantCulture));
        }

        private static void AppendChild(XmlNode node, Enum tag, bool value)
        {
            AppendChild(node, tag, value.ToString());
        }

        /// <summary>
        /// Formats a uint text value plus two double and two int attributes, using the same
        /// invariant and round-trip formats the reader expects.
        /// </summary>
        private static void AppendChild(XmlNode node, Enum tag, uint value, Enum attr1, double aValue1, Enum attr2, double aValue2, Enum dopAttr1, int dopValue1, Enum dopAttr2, int dopValue2)
        {
            AppendChild(node, tag, value.ToString(System.Globalization.CultureInfo.InvariantCulture),
                attr1, aValue1.ToString("r", System.Globalization.CultureInfo.InvariantCulture),
                attr2, aValue2.ToString("r", System.Globalization.CultureInfo.InvariantCulture),
                dopAttr1, dopValue1.ToString(System.Globalization.CultureInfo.InvariantCulture),
                dopAttr2, dopValue2.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        private static void AppendChild(XmlNode node, Enum tag, string value)
        {
            AppendChild(node, tag).InnerText = value;
        }

        /// <summary>
        /// Creates the element and attaches the four named attributes in order. The attribute names
        /// come from enum member names.
        /// </summary>
        private static void AppendChild(XmlNode node, Enum tag, string value,
            Enum attr1, string aValue1, Enum attr2, string aValue2,
            Enum dopAttr1, string dopValue1, Enum dopAttr2, string dopValue2)
        {
            // OwnerDocument is null when node is the XmlDocument itself, so the node is then used
            // as its own document.
            var document = node.OwnerDocument ?? node as XmlDocument;
            var element = AppendChild(document, node, tag);
            element.InnerText = value;
            var attribute1 = document.CreateAttribute(attr1.ToString());
            attribute1.Value = aValue1;
            element.Attributes.Append(attribute1);
            var attribute2 = document.CreateAttribute(attr2.ToString());
            attribute2.Value = aValue2;
            element.Attributes.Append(attribute2);
            var attribute3 = document.CreateAttribute(dopAttr1.ToString());
            attribute3.Value = dopValue1;
            element.Attributes.Append(attribute3);
            var attribute4 = document.CreateAttribute(dopAttr2.ToString());
            attribute4.Value = dopValue2;
            element.Attributes.Append(attribute4);
        }

        /// <summary>
        /// Creates an element named after the enum member and appends it as the last child of node.
        /// </summary>
        private static XmlElement AppendChild(XmlNode node, Enum tag)
        {
            var document = node.OwnerDocument ?? node as XmlDocument;
            var newNode = document.CreateElement(tag.ToString());
            return node.AppendChild(newNode) as XmlElement;
        }

        private static XmlElement AppendChild(XmlDocument doc, XmlNode node, Enum tag)
        {
            XmlElement newNode = doc.CreateElement(tag.ToString());
            return node.AppendChild(newNode) as XmlElement;
        }

        private static double GetDoubleValue(XmlElement node, Enum tag)
        {
            return Convert.ToDouble(GetStringValue(node, tag),
                                    System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Convert.ToBoolean accepts True or False in any letter case and throws FormatException
        /// for other text.
        /// </summary>
        private static bool GetBoolValue(XmlElement node, Enum tag)
        {
            return Convert.ToBoolean(GetStringValue(node, tag));
        }

        /// <summary>
        /// Reads the element text as a uint count and the four attributes as two doubles and two
        /// ints, all with the invariant culture.
        /// </summary>
        private static uint GetUIntValue(XmlElement node, out double aValue1, Enum attr1, out double aValue2,
            Enum attr2, out int dopValue1, Enum dopAttr1, out int dopValue2, Enum dopAttr2)
        {
            string str1, str2, str3, str4;
            var res = GetStringValue(node, out str1, attr1, out str2, attr2, out str3, dopAttr1, out str4, dopAttr2);
            aValue1 = Convert.ToDouble(str1, System.Globalization.CultureInfo.InvariantCulture);
            aValue2 = Convert.ToDouble(str2, System.Globalization.CultureInfo.InvariantCulture);
            dopValue1 = Convert.ToInt32(str3, System.Globalization.CultureInfo.InvariantCulture);
            dopValue2 = Convert.ToInt32(str4, System.Globalization.CultureInfo.InvariantCulture);
            // A negative or too-large count makes Convert.ToUInt32 throw OverflowException.
            return Convert.ToUInt32(res, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static string GetStringValue(XmlElement node, Enum tag)
        {
            return GetElement(node, tag).InnerText;
        }

        /// <summary>
        /// The attribute indexer gives null for a missing attribute, so reading Value then throws
        /// NullReferenceException instead of returning a default.
        /// </summary>
        private static string GetStringValue(XmlElement node, out string aValue1, Enum attr1, out string aValue2,
            Enum attr2, out string dopValue1, Enum dopAttr1, out string dopValue2, Enum dopAttr2)
        {
            aValue1 = node.Attributes[attr1.ToString()].Value;
            aValue2 = node.Attributes[attr2.ToString()].Value;
            dopValue1 = node.Attributes[dopAttr1.ToString()].Value;
            dopValue2 = node.Attributes[dopAttr2.ToString()].Value;
            return node.InnerText;
        }

        /// <summary>
        /// Counts matches at any depth under node, so the same tag nested deeper inside it would
        /// also make the count differ from 1 and raise the format error.
        /// </summary>
        private static XmlElement GetElement(XmlElement node, Enum tag)
        {
            var nodeList = GetNodes(node, tag);
            if (nodeList.Count != 1) throw new Exception(ErrorMessage);
            return nodeList[0] as XmlElement;
        }

        /// <summary>
        /// Returns the descendants with this tag name in document order, not just the direct
        /// children.
        /// </summary>
        private static XmlNodeList GetNodes(XmlElement node, Enum tag)
        {
            return node.GetElementsByTagName(tag.ToString());
        }
        #endregion XML serializing
        #endregion Serializing & deserializing

        /// <summary>
        /// Member names are written as XML element names, so renaming one changes the file format
        /// and makes existing files unreadable.
        /// </summary>
        private enum Nodes
        {
            ReferenceTable,
            Component,
            Temperature00,
            Temperature15,
            Temperature20,
            Temperature25,
            CriticalParams,
            Krit,
            Values,
        }

        private enum Tags
        {
            Version,
            Name,
            Alias,
            MolarMass,
            CompressFactor,
            SummationFactor,
            QMolarSuperior,
            QMolarInferior,
            CriticalTemp,
            CriticalPress,
            AcentricFactor,
            KritName,
            Value,
            IsCategory,
        }

        private enum Attr
        {
            Prob95, Prob99, Digits95, Digits99,
        }
    }

    /// <summary>
    /// Thrown by the two parsers when the file version is below the one they need. Version holds
    /// the value read from the file.
    /// </summary>
    class OldVersionException : Exception
    {
        internal int Version { get; private set; }

        internal OldVersionException(int version)
        {
            Version = version;
        }
    }

    /// <summary>
    /// Pairs the two tables. Deserialize fills only one side, while Serialize needs both sides to
    /// be set.
    /// </summary>
    struct ReferenceKritTable
    {
        internal ReferenceTable ReferenceTable { get; private set; }
        internal KritTable KritTable { get; private set; }

        /// <summary>
        /// Chaining to this() sets the auto-property backing fields before the properties are
        /// assigned, which older C# versions require in a struct constructor.
        /// </summary>
        internal ReferenceKritTable(ReferenceTable referenceTable, KritTable kritTable)
            : this()
        {
            ReferenceTable = referenceTable;
            KritTable = kritTable;
        }
    }
}
