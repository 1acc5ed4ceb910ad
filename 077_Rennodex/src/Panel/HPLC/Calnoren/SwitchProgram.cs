/*
 * An empty internal class with no fields or methods.
 */
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.HPLC.Calnoren
{
	class SwitchProgram
	{
	}
}
