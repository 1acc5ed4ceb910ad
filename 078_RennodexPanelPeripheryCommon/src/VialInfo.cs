/*
 * Holds a vial's number and mode text as strings, plus a flag marking the entry as fake. As a
 * struct it is copied by value.
 */
using System.Xml.Serialization;
using Rennodex.Panel.Periphery.Common.Helpers;

namespace Rennodex.Panel.Periphery.Common
{
    public struct VialInfo
    {
        public string Number { get; set; }
        public string ModeText { get; set; }
        public bool IsFake { get; set; }
    }
}
