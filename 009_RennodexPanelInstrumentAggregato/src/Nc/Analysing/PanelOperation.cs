/*
 * Enumerates operation kinds, with CreateChromatogramOnServer as zero.
 */
namespace Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;

public enum PanelOperation
{
	CreateChromatogramOnServer,
	FinishRecord,
	Tik,
	NewMethod,
	DbRefreshOnly
}
