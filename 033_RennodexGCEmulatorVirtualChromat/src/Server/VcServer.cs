/*
 * Declares a server class with only a parameterless, empty constructor.
 */
namespace Rennodex.GCEmulator.VirtualChromatograph.Server
{
	public class VcServer
	{
		public VcServer()
		{
		}
	}
}
