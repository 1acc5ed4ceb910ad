namespace Rennodex.Panel.Instrument.Aggregator.Helpers;

/// <summary>
/// Interface for disabling and enabling methods from classes that implement it
/// </summary>
internal interface ILockable
{
	/// <summary>
	/// Implementations ignore or refuse the locked methods until Unlock is called.
	/// </summary>
	void Lock();
	void Unlock();
}
