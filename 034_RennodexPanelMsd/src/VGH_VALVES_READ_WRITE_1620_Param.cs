using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

//<Name TwinCAT="VGH_VALVES_READ_WRITE" Id="1620"> <Cjm Bit="8" Name="SetCI1_" Description="биты результирующего байта (по кадру 321, где выключение имеет больший приоритет, чем включение), записываемого в микросхему управления клапанами"/> <Cjm Bit="9" Name="SetCI2_"/> <Cjm Bit="10" Name="SetCI3_"/> <Cjm Bit="11" Name="SetVI"/> <Cjm Bit="12" Name="SetCG1_"/> <Cjm Bit="13" Name="SetCG2_"/> <Cjm Bit="14" Name="SetRES1_"/> <Cjm Bit="15" Name="SetRES2_"/> <Cjm Bit="16" Name="StateCI1_" Description="состояние клапана, считанное из микросхемы управления клапанами"/> <Cjm Bit="17" Name="StateCI2_"/> <Cjm Bit="18" Name="StateCI3_"/> <Cjm Bit="19" Name="StateVI"/> <Cjm Bit="20" Name="StateCG1_"/> <Cjm Bit="21" Name="StateCG2_"/> <Cjm Bit="22" Name="StateRES1_"/> <Cjm Bit="23" Name="StateRES2_"/> </Name>
internal class VGH_VALVES_READ_WRITE_1620_Param : CanFlagsParam1B
{
    public VGH_VALVES_READ_WRITE_1620_Param()
    {
        this.Name = "VGH_VALVES_READ_WRITE_1620";
        this.Id = 1620;
        this.Description = "состояние клапанов";
        this.TransferMode = TransferMode.Tx;
        this.Flags.Add(SetCI1_ = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "SetCI1_",
            Description = "биты результирующего байта (по кадру 321, где выключение имеет больший приоритет, чем включение), записываемого в микросхему управления клапанами",
            Bit = Bits.B8
        });
        this.Flags.Add(SetCI2_ = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "SetCI2_",
            Description = "",
            Bit = Bits.B9
        });
        this.Flags.Add(SetCI3_ = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "SetCI3_",
            Description = "",
            Bit = Bits.B10
        });
        this.Flags.Add(SetVI = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "SetVI",
            Description = "",
            Bit = Bits.B11
        });
        this.Flags.Add(SetCG1_ = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "SetCG1_",
            Description = "",
            Bit = Bits.B12
        });
        this.Flags.Add(SetCG2_ = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "SetCG2_",
            Description = "",
            Bit = Bits.B13
        });
        this.Flags.Add(SetRES1_ = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "SetRES1_",
            Description = "",
            Bit = Bits.B14
        });
        this.Flags.Add(SetRES2_ = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "SetRES2_",
            Description = " ",
            Bit = Bits.B15
        });
        this.Flags.Add(StateCI1_ = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "StateCI1_",
            Description = "состояние клапана, считанное из микросхемы управления клапанами",
            Bit = Bits.B16
        });
        this.Flags.Add(StateCI2_ = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "StateCI2_",
            Description = "",
            Bit = Bits.B17
        });
        this.Flags.Add(StateCI3_ = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "StateCI3_",
            Description = "",
            Bit = Bits.B18
        });
        this.Flags.Add(StateVI = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "StateVI",
            Description = "",
            Bit = Bits.B19
        });
        this.Flags.Add(StateCG1_ = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "StateCG1_",
            Description = "",
            Bit = Bits.B20
        });
        this.Flags.Add(StateCG2_ = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "StateCG2_",
            Description = "",
            Bit = Bits.B21
        });
        this.Flags.Add(StateRES1_ = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "StateRES1_",
            Description = "",
            Bit = Bits.B22
        });
        this.Flags.Add(StateRES2_ = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "StateRES2_",
            Description = "",
            Bit = Bits.B23
        });
    }
    public CanFlag1B SetCI1_ { get; }

    public CanFlag1B SetCI2_ { get; }

    public CanFlag1B SetCI3_ { get; }

    public CanFlag1B SetVI { get; }

    public CanFlag1B SetCG1_ { get; }

    public CanFlag1B SetCG2_ { get; }

    public CanFlag1B SetRES1_ { get; }

    public CanFlag1B SetRES2_ { get; }

    public CanFlag1B StateCI1_ { get; }

    public CanFlag1B StateCI2_ { get; }

    public CanFlag1B StateCI3_ { get; }

    public CanFlag1B StateVI { get; }

    public CanFlag1B StateCG1_ { get; }

    public CanFlag1B StateCG2_ { get; }

    public CanFlag1B StateRES1_ { get; }

    public CanFlag1B StateRES2_ { get; }
}
