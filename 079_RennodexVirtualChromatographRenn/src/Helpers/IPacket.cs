namespace Rennodex.VirtualChromatograph.Rennodex.Helpers
{
	/// <summary>
	/// Интерфейс пакета
	/// </summary>
	interface IPacket : IBinarySerializable
	{
		/// <summary>
		/// Индентификатор пакета
		/// </summary>
		byte Id { get; }
	}
}
