/*
 * Writes a value at the end of a property path, following the same segment rules as GetValue. Each
 * call consumes one segment, descending through properties, the default indexer, and list items
 * found by Id or by zero-based position, and the last segment is set by reflection. It returns
 * true once a setter has run and false when a segment cannot be resolved. Unlike GetValue, it does
 * not search interface properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rennodex.Chromatogram.Model;

namespace Rennodex.Analytic31.CommonClasses
{
    public static partial class Common
    {
        /// <summary>
        /// Exceptions thrown by the reflected getters and setters are not caught here and reach the
        /// caller.
        /// </summary>
        public static bool SetValue(this object source, IEnumerable<string> pathArray, object value)
        {
            if (source == null) return false;
            var propertyCount = pathArray.Count();
            if (propertyCount == 0) return false;
            var type = source.GetType();
            var propertyName = pathArray.First();
            var propertySplitResult = propertyName.Split('[');
            var propertyIndex = -1;
            string propertyId = null;
            if (propertySplitResult.Count() > 1)
            {
                propertyName = propertySplitResult[0];
                propertyId = propertySplitResult[1].Split(']').First();
                if (!int.TryParse(propertyId, out propertyIndex)) propertyIndex = -1;
            }
            // When a bare "[n]" is the last segment, the default indexer is set directly.
            // Otherwise the indexed item is read and the rest of the path is applied to it.
            if ((propertyIndex > -1) && string.IsNullOrEmpty(propertyName))
            {
                var itemProperty = type.GetProperty("Item");
                if (itemProperty == null) return false;
                if (propertyCount == 1)
                {
                    itemProperty.SetValue(source, value, new object[] { propertyIndex });
                    return true;
                }
                else
                {
                    var itemValue = itemProperty.GetValue(source, new object[] { propertyIndex });
                    return SetValue(itemValue, pathArray.Skip(1), value);
                }
            }
            var property = type.GetProperty(propertyName);
            if (property == null) return false;
            // A last segment such as "Values[2]" passes 2 as the index argument of that property's
            // own setter, not of an item in the collection it holds.
            if (propertyCount == 1)
            {
                var indexParameters = propertyIndex > -1 ? new object[] { propertyIndex } : null;
                property.SetValue(source, value, indexParameters);
                return true;
            }
            var propertyValue = property.GetValue(source, null);
            var listProperty = propertyValue as IEnumerable;
            if (listProperty == null)
            {
                // A null intermediate value stops the walk with false.
                return propertyValue != null ? SetValue(propertyValue, pathArray.Skip(1), value) : false;
            }
            if (!string.IsNullOrEmpty(propertyId))
            {
                foreach (var item in listProperty)
                {
                    var item1 = item as IIdItem;
                    if (item1 == null)
                    {
                        var metadata = item as IPluginMetadata;
                        if (metadata == null) break;
                        if (metadata.Id != propertyId) continue;
                        if (propertyCount == 1)
                        {
                            property.SetValue(listProperty, value);
                            return true;
                        }
                        else
                        {
                            return SetValue(item, pathArray.Skip(1), value);
                        }
                    }
                    if (item1.Id != propertyId) continue;
                    if (propertyCount == 1)
                    {
                        property.SetValue(listProperty, value);
                        return true;
                    }
                    else
                    {
                        return SetValue(item, pathArray.Skip(1), value);
                    }
                }
            }
            // Unlike GetValue, a collection reached without a numeric index or a matching Id fails
            // here instead of being returned.
            if (propertyIndex < 0) return false;
            // Index 2 counts down to the third item, which receives the remaining path. An index
            // past the end gives false.
            foreach (var item in listProperty)
            {
                propertyIndex--;
                if (propertyIndex < 0)
                {
                    return SetValue(item, pathArray.Skip(1), value);
                }
            }
            return false;
        }

        public static bool SetValue(this object source, string path, object value)
        {
            // ConvertObjectPath splits the path on dots outside brackets.
            if (string.IsNullOrEmpty(path)) return false;
            return SetValue(source, ConvertObjectPath(path), value);
        }
    }
}
