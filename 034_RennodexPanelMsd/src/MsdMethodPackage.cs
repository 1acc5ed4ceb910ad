/*
 * Holds two settings strings and a jagged array of uint identifiers.
 */
namespace Rennodex.Panel.MSD
{
	public class MsdMethodPackage
	{
		public string Settings { get; set; }
		public string UISettings { get; set; }
		public uint[][] MatchingIds { get; set; }
	}
}
