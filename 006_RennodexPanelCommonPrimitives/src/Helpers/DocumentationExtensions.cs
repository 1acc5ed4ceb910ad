/*
 * Finds the summary text of a type, property or field in the XML documentation file that sits next
 * to its assembly. Each assembly's member elements are read once and cached.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Rennodex.Panel.Common.Primitives.Helpers
{
    /// <summary>
    /// Текст summary типов и членов из XML-документации, лежащей рядом со сборкой (Assembly.xml).
    /// </summary>
    public static class DocumentationExtensions
    {
        private static readonly ConcurrentDictionary<Assembly, XElement[]> Members = new ConcurrentDictionary<Assembly, XElement[]>();

        public static string? GetSummary(this MemberInfo member)
        {
            var type = member as Type ?? member.DeclaringType;
            if (type == null) return null;
            // Reflection writes nested types as A.B+C, while documentation ids use A.B.C, so '+'
            // becomes '.'.
            var typeName = type.FullName?.Replace('+', '.');
            // Methods, events and constructors get no id, so they return null.
            var id = member switch
            {
                Type _ => "T:" + typeName,
                PropertyInfo _ => $"P:{typeName}.{member.Name}",
                FieldInfo _ => $"F:{typeName}.{member.Name}",
                _ => null
            };
            if (id == null) return null;
            var element = Members.GetOrAdd(type.Assembly, Load)
                .FirstOrDefault(e => (string?)e.Attribute("name") == id);
            return element?.Element("summary")?.Value.Trim();
        }

        private static XElement[] Load(Assembly assembly)
        {
            try
            {
                var fileName = Path.ChangeExtension(assembly.Location, ".xml");
                // A missing file gives an empty array. That array is cached like a loaded one, so
                // the file is not looked for again.
                return File.Exists(fileName) ? XDocument.Load(fileName).Descendants("member").ToArray() : new XElement[0];
            }
            catch
            {
                // Any read or parse failure also yields an empty, cached result.
                return new XElement[0];
            }
        }
    }
}
