/*
 * Pump 9010 states, from Initializing at 0 through Purging at 7.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Pumps9010
{
	public enum State
	{
		Initializing = 0,
		Ready = 1,
		Run = 2,
		Pressure = 3,
		Diagnosis = 4,
		Halt = 5,
		Fault = 6,
		Purging = 7
	}
}
