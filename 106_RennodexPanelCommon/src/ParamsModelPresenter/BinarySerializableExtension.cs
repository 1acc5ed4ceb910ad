/*
 * Measures a serializable object by writing it into a scratch memory stream, and serializes an
 * object that may be null.
 */
using System.Linq;
using Rennodex.Panel.Common.ParamsModelPresenter;
using System.IO;

namespace Rennodex.Panel.Common.ParamsModelPresenter
{
	/// <summary>
	/// Методы расширения для IBinarySerializable
	/// </summary>
	public static class BinarySerializableExtension
	{
		#region Static methods

		/// <summary>
		/// Длина пакета
		/// </summary>
		/// <param name="packet"></param>
		/// <returns></returns>
		public static byte Length(this IBinarySerializable packet)
		{
			using (var writer = new MemoryStream())
			{
				packet.Serialize(new WriterWrapper(writer, ReverseFlag.All));
				// The byte cast keeps only the low eight bits, so a 300-byte result reports 44.
				return (byte)writer.Length;
			}
		}
		public static void Serialize(this IBinarySerializable s, Wrapper wrapper)
		{
			s?.Serialize(wrapper);
		}

		#endregion
	}
}
