using System.ComponentModel;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// The converter supplies display text for the values.
    /// </summary>
    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum ConnectionType
    {
        Tcp,
        Com
    }
}
