using System;
using System.Globalization;
using System.IO;

namespace Rennodex.Converter.Common.CommonControls
{
    /// <summary>
    /// Turns a method value into its display name: a rooted path becomes its file name without
    /// extension, and any scheduler suffix is cut off.
    /// </summary>
    internal class OriginalMethodConverter : ConverterBase<OriginalMethodConverter>
    {
        #region Overrides of ConverterBase

        /// <summary>
        ///     Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source. </param>
        /// <param name="targetType">The type of the binding target property. </param>
        /// <param name="parameter">The converter parameter to use. </param>
        /// <param name="culture">The culture to use in the converter. </param>
        /// <returns>
        ///     A converted value.If the method returns null, the valid null value is used.
        /// </returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var originalMethod = value as string;

            // Only rooted paths are reduced to a file name, so a bare name such as
            // "Assay_Scheduler" keeps any dots it has and only loses the suffix.
            return string.IsNullOrEmpty(originalMethod) ? null : ExcludeScheduler(Path.IsPathRooted(originalMethod) ? Path.GetFileNameWithoutExtension(originalMethod) : originalMethod);
        }

        #endregion

        #region Private methods

        private static string ExcludeScheduler(string method)
        {
            if (method == null) return null;

            // The match ignores case and takes the first occurrence, so "Assay_SCHEDULER_2"
            // becomes "Assay".
            var i = method.IndexOf("_Scheduler", StringComparison.InvariantCultureIgnoreCase);

            return i < 0 ? method : method.Substring(0, i);
        }

        #endregion
    }
}
