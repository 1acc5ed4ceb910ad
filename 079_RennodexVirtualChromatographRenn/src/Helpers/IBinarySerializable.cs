namespace Rennodex.VirtualChromatograph.Rennodex.Helpers
{
	/// <summary>
	/// Интерфейс сериализации (десериализации) пакетов
	/// </summary>
	public interface IBinarySerializable
	{
		/// <summary>
		/// (де)Сериализация (данные - в ту или иную сторону берутся с/из поля пакета)
		/// </summary>
		/// <param name="wrapper">Обертка для данных</param>
		void Serialize(Wrapper wrapper);
	}
}
