/*
 * One method serves both directions; the Wrapper that is passed in decides whether fields are read
 * or written.
 */
namespace Rennodex.VirtualChromatograph.CALNOREN.Helpers
{
	public interface IBinarySerializable
	{
		void Serialize(Wrapper wrapper);
	}
}
