/*
 * Creates a default instance of a type, passing strings an empty char array, and returns null when
 * construction throws.
 */
using System;

namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
	internal static class ActivatorHelper
	{
		public static object? CreateInstance(this Type type)
		{
			try
			{
				if (type == typeof(string))
				{
					return Activator.CreateInstance(type, new char[0]);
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
