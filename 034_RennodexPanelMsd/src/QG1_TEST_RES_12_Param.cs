/*
 * Sets up a one-byte Tx flags parameter for test results, with Id 0xc (12 in decimal). It exposes
 * six named flags that all share the parameter's Data.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG1_TEST_RES_12_Param : CanFlagsParam1B
{
    public QG1_TEST_RES_12_Param()
    {
        Name = "QG1_TEST_RES_12";
        Id = 0xc;
        Description = "Результаты выполнения теста";
        TransferMode = TransferMode.Tx;
        
        // Test0_ through Test4_ take bits B0 to B4 in order, and OK is added last. Every flag's
        // getter and setter lambdas read and replace the same Data, so each flag write goes
        // through this parameter's value.
        this.Flags.Add(Test0_ = new CanFlag1B(() => Data, u => Data = u) { Name = "Test0_", Description = "", Bit = Bits.B0 });this.Flags.Add(Test1_ = new CanFlag1B(() => Data, u => Data = u) { Name = "Test1_", Description = "", Bit = Bits.B1 });this.Flags.Add(Test2_ = new CanFlag1B(() => Data, u => Data = u) { Name = "Test2_", Description = "", Bit = Bits.B2 });this.Flags.Add(Test3_ = new CanFlag1B(() => Data, u => Data = u) { Name = "Test3_", Description = "", Bit = Bits.B3 });this.Flags.Add(Test4_ = new CanFlag1B(() => Data, u => Data = u) { Name = "Test4_", Description = "", Bit = Bits.B4 });this.Flags.Add(OK = new CanFlag1B(() => Data, u => Data = u) { Name = "OK", Description = "", Bit = Bits.B8 });
    }
    public CanFlag1B Test0_ { get; }
    public CanFlag1B Test1_ { get; }
    public CanFlag1B Test2_ { get; }
    public CanFlag1B Test3_ { get; }
    public CanFlag1B Test4_ { get; }
    public CanFlag1B OK { get; }
}
