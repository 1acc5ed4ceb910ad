/*
 * Decides which object properties become wrapper nodes and which of them are shown read-only.
 * Allow rejects a property marked Browsable(false), a property whose declared or current runtime
 * type is an array of double, float or decimal, and a property whose name is on the reject list.
 * IsReadOnly checks a separate name list. Both lists match the whole name, ignoring case.
 */
using System.ComponentModel;

namespace Rennodex.DataManager.Analytic.Wrappers
{
    internal static class PropertyFilter
    {
        /// <summary>
        /// Names of hidden properties; "Color" and "color" are rejected, but "ColorName" is kept
        /// because the whole name must match.
        /// </summary>
        private static readonly string[] RejectList = new[]
        {
            "IsMSD",
            "IsHaveMsd",
            "IsMethod",
            "IsIntegrable",
            "IsVisible",
            "IsEnabled",
            "IsCalcExecuted",
            "IsNeedMsdClear",
            "IsAverage",
            "IsActive",
            "IsShift",
            "IsLink",
            "IsNotNormalize",
            "XML",
            "Tag",
            "Vial",
            "ProcessIntegration",
            "ProcessIdentification",
            "ProcessCalibration",
            "Version",
            "DetectorType",
            "AdditionInfo",
            "NoiseAmperage",
            "DriftAmperage",
            "Provider",
            "ProcessQuantitation",
            "IsPermanent",
            "ResponseUnit",
            "Points",
            "Count",
            "OriginalStartTime",
            "OriginalFrequency",
            "OrdinalNumber",
            "GraduationLevels",
            "MSDScanIDs",
            "OriginalId",
            "Markers",
            "Color",
            "Id",
            "Processes",
            "Revision",
            "Owner",
            "AccesDateTime",
            "CopyRight",
            "InRecord",
            "LastCalcDateTime",
            "PeakCaption",
            "MSDIdentificationCount",
            "MsdIdentifications",
            "UserInfo.Column",
            "MSDSettings",
            "CahceIsOld",
            "GraphMaxX",
            "GraphMaxY",
            "GraphMinX",
            "GraphMinY",
            "ViewState",
            "InstrumentInfoXml",
            "InstrumentXml"
        };
        /// <summary>
        /// Names whose wrappers are listed but not editable; "Provider" also appears in RejectList,
        /// so Allow already drops it.
        /// </summary>
        private static readonly string[] ReadonlyList = new[]
        {
            "Number",
            "AnalyseDate",
            "Parent",
            "Provider"
        };

        public static bool Allow(PropertyDescriptor property, object propertyOwner)
        {
            // Only an explicit Browsable(false) hides a property; a property with no such
            // attribute stays visible.
            if (property.Attributes.OfType<Attribute>().Any(a => a is BrowsableAttribute { Browsable: false }))
                return false;

            // The value is read so that a property declared as object but holding a double[] at
            // run time is rejected too; a null value skips this runtime check.
            var value = property.GetValue(propertyOwner);
            if (IsNumericArray(property.PropertyType) || IsNumericArray(value?.GetType()))
                return false;

            return !RejectList.Any(item => string.Equals(property.Name, item, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        ///     Определяет является ли тип одномерным массивом числовых типов
        /// </summary>
        private static bool IsNumericArray(Type type)
        {
            if (type == null || !type.IsArray) return false;

            var elementType = type.GetElementType();
            // Nullable element types are unwrapped, so double?[] counts as numeric while int[] and
            // List<double> do not.
            elementType = Nullable.GetUnderlyingType(elementType) ?? elementType;
            return elementType == typeof(double) ||
                   elementType == typeof(float) ||
                   elementType == typeof(decimal);
        }

        /// <summary>
        /// Attributes such as ReadOnlyAttribute are not consulted; only the name list decides.
        /// </summary>
        public static bool IsReadOnly(PropertyDescriptor property)
        {
            return ReadonlyList.Any(item => string.Equals(property.Name, item, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
