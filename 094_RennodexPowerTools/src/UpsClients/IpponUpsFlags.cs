/*
 * Flags enum with one bit, 0x80, named ACDown.
 */
using System;

namespace Rennodex.PowerTools.UpsClients
{
	[Flags]
	public enum IpponUpsFlags
	{
		ACDown = 0x80
	}
}
