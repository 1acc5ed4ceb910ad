/*
 * Holds the CI gas, inlet and calibration gas flow choices referenced by Method.ci.
 */
namespace Rennodex.Panel3.Model.MSD;

public class MethodCi
{
    public EMethodCiGas gas { get; set; }  
    public EMethodCiInlet inlet { get; set; }
    public EMethodCalGasFlow flow { get; set; }
}
