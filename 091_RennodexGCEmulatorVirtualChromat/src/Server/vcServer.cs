/*
 * Declares VcServer, a public class with no members or behaviour.
 */
#region #region Using directives


#endregion

namespace Rennodex.GCEmulator.VirtualChromatograph.Server
{
	public class VcServer
    {
    }
}
