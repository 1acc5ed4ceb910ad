namespace Rennodex.VirtualChromatograph.Rennodex.Helpers
{
	/// <summary>
	/// Интерфейс пакета с подиндентификатором
	/// </summary>
	interface ISubIdPacket : IPacket
	{
		/// <summary>
		/// Подиндентификатор пакета
		/// </summary>
		byte SubId { get; }
	}
}
