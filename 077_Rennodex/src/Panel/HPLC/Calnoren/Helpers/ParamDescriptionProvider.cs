/*
 * Supplies a type descriptor that presents the properties of several source objects as one flat
 * set, each renamed with its source's class name and an underscore.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Rennodex.Panel.HPLC.Calnoren.Helpers
{
    public class ParamDescriptionProvider : TypeDescriptionProvider
    {
        private readonly object[] _sources;

        /// <summary>
        /// Ignores both arguments and rebuilds the whole set on every call.
        /// </summary>
        public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
        {
            var props = new Dictionary<string, PropertyBundle>();

            foreach (var source in _sources)
            {
                foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(source))
                {
                    // A source of class Detector with property Gain gives Detector_Gain; two
                    // sources of one class produce the same names, and the later source wins.
                    var name = source.GetType().Name + "_" + property.Name;
                    props[name] = new PropertyBundle
                    {
                        Name = name,
                        PropertyDescriptor = property,
                        SourceObject = source
                    };
                }
            }

            return new ParamTypeDescriptor(props);
        }

        public ParamDescriptionProvider(object[] sourceses)
        {
            _sources = sourceses;
        }
    }
}
