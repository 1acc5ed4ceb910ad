/*
 * Turns the merged name-to-bundle map into property descriptors on request, one forwarding
 * descriptor per entry.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;

namespace Rennodex.Panel.HPLC.Calnoren.Helpers
{
    public class ParamTypeDescriptor : CustomTypeDescriptor
    {
        private readonly IDictionary<string, PropertyBundle> _props;

        public override PropertyDescriptorCollection GetProperties()
        {
            return GetProperties(null);
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored, and fresh descriptors are built on every call in
            // the map's enumeration order.
            PropertyDescriptor[] props = _props.Select(p => new ParamPropertyDescriptor(new KeyValuePair<string, PropertyBundle>(p.Key, p.Value))).ToArray();
            return new PropertyDescriptorCollection(props, false);
        }

        internal ParamTypeDescriptor(IDictionary<string, PropertyBundle> props)
        {
            _props = props;
        }
    }
}
