/*
 * Names the two sampler log kinds: communication and plugin work.
 */
namespace Rennodex.VirtualChromatograph.Rennodex.LiquidAutoSampler
{
	public enum SamplerLogFileType
	{
		Communication, PluginWork
	}
}
