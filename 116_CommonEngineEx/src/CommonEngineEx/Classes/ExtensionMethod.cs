/*
 * Provides IsNull, a null test callable as an extension on any object reference.
 */
namespace CommonEngineEx.Classes
{

    public static class ExtensionMethod
    {
        public static bool IsNull(this object value)
        {
            return value == null;
        }
    }
}
