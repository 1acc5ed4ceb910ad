using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.Common.PowerTools.Model
{
	/// <summary>
	/// Заголовочный пакет для работы с монитором питания
	/// </summary>
	public class PowerMonitorHeaderPacket : HeaderPacket<byte>
	{
		#region Methods

		/// <summary>
		/// Сериализация
		/// </summary>
		/// <param name="wrapper"></param>
		public override void Serialize(Wrapper wrapper)
		{
			// The header carries only the packet Id as a single byte.
			wrapper.AsByte(() => Id, b => Id = b);
		}

		#endregion
	}
}
