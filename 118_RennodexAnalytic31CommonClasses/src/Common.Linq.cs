/*
 * Resolves dotted property paths against an object graph by reflection and folds the numeric
 * leaves of such paths into one aggregate. ConvertObjectPath cuts a path string into segments,
 * keeping dots inside brackets within one segment. GetValue handles one segment per recursive
 * call: a named property, the default indexer, a list item by position, or a list item whose Id
 * matches the bracket text. GetCollectionValue walks the path through FillCollectionValue, which
 * fans out over every collection it meets and gathers int and double leaves before summing,
 * averaging or taking the minimum or maximum.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Rennodex.Chromatogram.Model;

namespace Rennodex.Analytic31.CommonClasses
{
    public static partial class Common
    {
        /// <summary>
        /// Segment forms are "Name", "Name[key]" and "[n]". A null source, a null or empty path, or
        /// an unknown property gives null.
        /// </summary>
        public static object GetValue(this object source, IEnumerable<string> pathArray)
        {
            if (source == null || pathArray == null) return null;
            var propertyCount = pathArray.Count();
            if (propertyCount == 0) return null;
            var type = source.GetType();
            var propertyName = pathArray.First();
            // For "Peaks[2]" this gives name "Peaks" and id "2", which also parses as index 2. For
            // "Peaks[A1]" the id is "A1" and the index stays -1.
            var propertySplitResult = propertyName.Split('[');
            var propertyIndex = -1;
            string propertyId = null;
            if (propertySplitResult.Count() > 1)
            {
                propertyName = propertySplitResult[0];
                propertyId = propertySplitResult[1].Split(']').First();
                if (!int.TryParse(propertyId, out propertyIndex)) propertyIndex = -1;
            }
            // A bare "[n]" segment reads the type's default indexer, reflected under the name
            // "Item", with n as its argument.
            if ((propertyIndex > -1) && string.IsNullOrEmpty(propertyName))
            {
                var itemProperty = type.GetProperty("Item");
                if (itemProperty == null) return null;
                var itemValue = itemProperty.GetValue(source, new object[] { propertyIndex });
                return propertyCount == 1 ? itemValue : GetValue(itemValue, pathArray.Skip(1));
            }
            var property = type.GetProperty(propertyName);
            // Falls back to properties declared on the implemented interfaces, and the first
            // interface that has a property of this name wins.
            if (property == null)
            {
                var interfaces = type.GetInterfaces();
                if (interfaces == null) return null;
                foreach (var item in interfaces)
                {
                    property = item.GetProperty(propertyName);
                    if (property != null) break;
                }
                if (property == null) return null;
            }
            var value = property.GetValue(source, null);
            var listProperty = value as IEnumerable;
            if (listProperty == null)
            {
                return propertyCount == 1 ? value : (value == null ? null : GetValue(value, pathArray.Skip(1)));
            }
            // Id lookup runs before positional lookup, so with "Peaks[2]" an item whose Id is "2"
            // wins over the third item. The scan stops at the first item that is neither IIdItem
            // nor IPluginMetadata and then falls through to positional lookup.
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
                        return propertyCount == 1 ? item : GetValue(item, pathArray.Skip(1));
                    }
                    if (item1.Id != propertyId) continue;
                    return propertyCount == 1 ? item : GetValue(item, pathArray.Skip(1));
                }
            }
            // Without a numeric index, including an unmatched non-numeric id, the collection
            // itself is returned even when segments remain. A string value also lands here, since
            // strings are enumerable. FillCollectionValue gets collections this way before
            // iterating them itself.
            if (propertyIndex < 0)
            {
                return listProperty != null ? value : null;
            }
            // Counts down to a zero-based position: index 2 reaches -1 on the third item. An index
            // past the end gives null.
            foreach (var item in listProperty)
            {
                propertyIndex--;
                if (propertyIndex < 0) 
                {
                    return propertyCount == 1 ? item : GetValue(item, pathArray.Skip(1));
                }
            }
            return null;
        }

        [Localizable(false)]
        public static object GetValue(this object source, string path)
        {
            var result = ConvertObjectPath(path);
            if (result == null) return null;
            return GetValue(source, result);
        }

        public static object GetCollectionValue(this object source, string path, CollectionFunction func)
        {
            var pathArray = ConvertObjectPath(path);
            if (pathArray == null) return null;
            var values = new List<double>();
            FillCollectionValue(source, pathArray.ToArray(), values);
            // With nothing collected, Sum gives 0 while Average, Min and Max throw
            // InvalidOperationException, as LINQ does on empty sequences.
            switch (func)
            {
                case CollectionFunction.Sum:
                    return values.Sum();
                case CollectionFunction.Avg:
                    return values.Average();
                case CollectionFunction.Min:
                    return values.Min();
                case CollectionFunction.Max:
                    return values.Max();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Appends to values instead of returning, so the recursive calls over items all fill one
        /// shared list.
        /// </summary>
        private static void FillCollectionValue(object source, string[] pathArray, List<double> values)
        {
            var result = source;
            for (var i = 0; i < pathArray.Length; i++)
            {
                var propertyName = pathArray[i];
                result = result.GetValue(new[] { propertyName });
                if (result == null) return;
                // Strings are enumerable, so without this check they would be walked as
                // characters.
                if (result is string) return;
                // A number ends this branch even if segments remain. Other numeric types such as
                // float or decimal are not added; they stop the walk as value types below.
                if (result is int || result is double)
                {
                    values.Add(Convert.ToDouble(result));
                    return;
                }
                var list = result as IEnumerable;
                if (list == null)
                {
                    if (result.GetType().IsValueType) return;
                }
                else
                {
                    // Each item continues with the segments after this one, so "Peaks.Area" adds
                    // the Area of every peak.
                    var restPathArray = pathArray.Skip(i + 1).ToArray();
                    foreach (var item in list) FillCollectionValue(item, restPathArray, values);
                }
            }
        }

        /// <summary>
        /// Splits on dots but rejoins the pieces inside brackets, so "A[x.y].B" becomes "A[x.y]"
        /// and "B". Null or empty input gives null.
        /// </summary>
        private static IEnumerable<string> ConvertObjectPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            var pathArray = path.Split('.');
            var result = new List<string>();
            var openFlag = 0;
            foreach (var item in pathArray)
            {
                switch (openFlag)
                {
                    case 0:
                        result.Add(item);
                        if (!((item.Contains("[") && (!item.Contains("]"))))) continue;
                        openFlag = 1;
                        continue;
                    case 1:
                        break;
                    default:
                        continue;
                }
                // Inside an open bracket, the piece is glued back onto the previous segment with
                // the dot that the split removed.
                result[result.Count - 1] = result[result.Count - 1] + "." + item;
                // if close bracket [], then close
                if (item.Contains("]")) openFlag = 0;
            }
            return result;
        }
    }
}
