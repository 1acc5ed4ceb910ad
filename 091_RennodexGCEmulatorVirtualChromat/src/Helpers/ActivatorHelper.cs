/*
 * Extension that builds an instance of a type through its parameterless constructor, returning
 * null if construction throws.
 */
using System;

namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    internal static class ActivatorHelper
    {
        public static object CreateInstance(this Type type)
        {
            try
            {
                // String has no parameterless constructor, so an empty char array is passed,
                // giving an empty string.
                if (type == typeof (string))
                {
                    return Activator.CreateInstance(type,new char[0]);
                }
                return Activator.CreateInstance(type);
            }
            catch (Exception)
            {
                return null;
            }
        }

    }
}
