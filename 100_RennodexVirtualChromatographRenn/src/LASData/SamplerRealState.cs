/*
 * Lists three sampler states numbered from zero, so an unset value reads as Idle.
 */
namespace Rennodex.VirtualChromatograph.Rennodex.LiquidAutoSampler.LASDataManager2.LASData
{
    public enum SamplerRealState
    {
        Idle,

        InWork,

        WorkDone,
    }
}
