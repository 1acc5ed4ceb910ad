/*
 * Reads an XML documentation file and returns the trimmed summary text for a class or property,
 * looked up by its documentation member id. Init must run before any lookup, since _elements
 * starts null; it loads every member element into that array, and each lookup scans it.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Analytic4.Model.CodeGenerator
{
    public class CommentBuilder
    {
        private XElement[] _elements;


        public void Init(string commentFileName)
        {
            try
            {
                _elements = XDocument.Load(commentFileName).Descendants("member").ToArray();
            }
            catch {
                // Any load or parse failure leaves an empty array, so later lookups return null
                // instead of throwing.
                _elements = new XElement[0];
            }
        }

        public string GetSummaryToClass(string className)
        {
            return GetSummary("T:" + className);
        }

        public string GetSummaryToProperty(string className, string propertyName)
        {
            // For class A4Peak and property id this builds the id P:A4Peak.id.
            return GetSummary($"P:{className}.{propertyName}");
        }

        private string GetSummary(string value)
        {
            XElement v = _elements.FirstOrDefault(
                a =>
                {
                    XAttribute name = a.Attribute("name");
                    return name != null && name.Value == value;
                });

            if (v == null)
            {
                return null;
            }

            XElement summary = v.Element("summary");

            if (summary == null)
            {
                return null;
            }

            // Trims only newlines and spaces at both ends, so tabs, carriage returns and inner
            // line breaks stay.
            return summary.Value.Trim('\n', ' ');
        }
    }
}
