/*
 * UVD 9020 external contact output: Close 0, Open 1.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020 {
    public enum ExternalContactOutput {
        Close = 0,
        Open = 1
    }
}
