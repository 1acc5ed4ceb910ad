namespace Rennodex.Panel3.Model.MSD;

public class MethodCi
{
    public EMethodCiGas gas { get; set; }  
    /// <summary>
    /// inlet and flow are non-public, so only gas is serialized by default.
    /// </summary>
    private EMethodCiInlet inlet { get; set; }
    private EMethodCalGasFlow flow { get; set; }
}
