/*
 * Binds a reflected property to the object that owns it, so Value reads and writes that property
 * on PropertyOwner. Path and RootObject are only stored for callers.
 */
using System.Reflection;

namespace Rennodex.Panel.Periphery.Common
{
    public class PropertyWrapper
    {
        public PropertyInfo PropertyInfo { get; set; }
        public string Path { get; set; }
        public object PropertyOwner { get; set; }
        public object RootObject { get; set; }
        public object Value {
            get => PropertyInfo.GetValue(PropertyOwner);
            set => PropertyInfo.SetValue(PropertyOwner, value); }
    }
}
