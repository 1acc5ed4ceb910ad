/*
 * Inlet A or B for a method's Ci gas; A is the default value.
 */
namespace Rennodex.Panel3.Model.MSD
{
    public enum EMethodCiInlet
    {
        A,
        B,
    }
}
