/*
 * Gives the display name used by WrapperBase.VisualName, returning the property name unchanged.
 */
namespace Rennodex.DataManager.Analytic.Wrappers
{
    static class PropertyDictionary
    {
        public static string GetName(string propertyName)
        {
            return propertyName;
        }
    }
}
