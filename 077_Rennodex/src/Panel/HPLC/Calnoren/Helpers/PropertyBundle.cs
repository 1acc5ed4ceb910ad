/*
 * Holds one source property's descriptor, the object it belongs to and its merged name.
 */
using System.ComponentModel;

namespace Rennodex.Panel.HPLC.Calnoren.Helpers
{
    public class PropertyBundle
    {
        public object SourceObject { get; set; }
        public PropertyDescriptor PropertyDescriptor { get; set; }
        public string Name { get; set; }
        public PropertyBundle() {}
    }
}
