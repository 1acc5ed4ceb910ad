/*
 * Pump 9010 kinds: quaternary 0, binary 1, isocratic 2.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Pumps9010
{
	public enum PumpType
	{
		Quaternary = 0,
		Binary = 1,
		Isocratic = 2
	}
}
