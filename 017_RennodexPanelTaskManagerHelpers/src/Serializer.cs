/*
 * Extension methods that turn objects into XML strings and back through the shared common
 * serializer, so Clone copies by round-tripping.
 */
using System;

namespace Rennodex.Panel.TaskManager.Helpers
{
	public static class Serializer
	{
		public static T FromXmlString<T>(this string source)
		{
			try
			{
				return Rennodex.Panel.Common.Primitives.Helpers.Serializer.DeserializeFromString<T>(source, null);
			}
			catch
			{
				// Any deserialization failure yields a newly constructed T instead of throwing.
				return (T)Activator.CreateInstance(typeof(T));
			}
		}

		public static string ToXmlString<T>(this T source)
		{
			return Rennodex.Panel.Common.Primitives.Helpers.Serializer.SerializeToStrig<T>(source, null);
		}

		public static T Clone<T>(this T source)
		{
			// If the round trip fails to parse, the result is an empty new T.
			return ToXmlString<T>(source).FromXmlString<T>();
		}
	}
}
