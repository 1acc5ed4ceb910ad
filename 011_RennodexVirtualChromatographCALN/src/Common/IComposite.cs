/*
 * A binary-serializable item with a string Id, which GetItemId passes to FlatParams.
 */
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Common
{
	interface IComposite : IBinarySerializable
	{
		string Id { get; }
	}
}
