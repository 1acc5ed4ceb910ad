using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

//<Name Full="VGH_PUMP1_STATUS_1625_Param" TwinCAT="VGH_PUMP1_STATUS" Id="1625"> <Cjm Bit="0" Name="fail"/> <Cjm Bit="1" Name="stopped_speed"/> <Cjm Bit="2" Name="normal_speed"/> <Cjm Bit="3" Name="vent_valve"/> <Cjm Bit="4" Name="start"/> <Cjm Bit="5" Name="serial_enable"/> <Cjm Bit="6" Name="stndby"/> <Cjm Bit="7" Name="half_full_speed"/> <Cjm Bit="8" Name="parallel_mode"/> <Cjm Bit="9" Name="serilal_mode"/> <Cjm Bit="10" Name="invalid_software"/> <Cjm Bit="11" Name="upload_incomplete"/> <Cjm Bit="12" Name="timer_expired"/> <Cjm Bit="13" Name="hard_trip"/> <Cjm Bit="14" Name="termistor_error"/> <Cjm Bit="15" Name="ser_ctrl_mode_interlock"/> <Cjm Bit="23" Name="TMPERR_TYPE_pfiefer_Counter"/> <Cjm Bit="31" Name="TMPERRCODE_pfeifer"/> </Name>
internal class VGH_PUMP1_STATUS_1625_Param : CanFlagsParam1B
{
    public VGH_PUMP1_STATUS_1625_Param()
    {
        this.Name = "VGH_PUMP1_STATUS_1625";
        this.Id = 1625;
        this.Description = "слово состояния насоса";
        this.TransferMode = TransferMode.Tx;
        this.Flags.Add(fail = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "fail",
            Description = "",
            Bit = Bits.B0
        });
        this.Flags.Add(stopped_speed = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "stopped_speed",
            Description = "",
            Bit = Bits.B1
        });
        this.Flags.Add(normal_speed = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "normal_speed",
            Description = "",
            Bit = Bits.B2
        });
        this.Flags.Add(vent_valve = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "vent_valve",
            Description = "",
            Bit = Bits.B3
        });
        this.Flags.Add(start = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "start",
            Description = "",
            Bit = Bits.B4
        });
        this.Flags.Add(serial_enable = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "serial_enable",
            Description = "",
            Bit = Bits.B5
        });
        this.Flags.Add(stndby = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "stndby",
            Description = "",
            Bit = Bits.B6
        });
        this.Flags.Add(half_full_speed = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "half_full_speed",
            Description = "",
            Bit = Bits.B7
        });
        this.Flags.Add(parallel_mode = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "parallel_mode",
            Description = "",
            Bit = Bits.B8
        });
        this.Flags.Add(serilal_mode = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "serilal_mode",
            Description = "",
            Bit = Bits.B9
        });
        this.Flags.Add(invalid_software = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "invalid_software",
            Description = "",
            Bit = Bits.B10
        });
        this.Flags.Add(upload_incomplete = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "upload_incomplete",
            Description = "",
            Bit = Bits.B11
        });
        this.Flags.Add(timer_expired = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "timer_expired",
            Description = "",
            Bit = Bits.B12
        });
        this.Flags.Add(hard_trip = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "hard_trip",
            Description = "",
            Bit = Bits.B13
        });
        this.Flags.Add(termistor_error = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "termistor_error",
            Description = "",
            Bit = Bits.B14
        });
        this.Flags.Add(ser_ctrl_mode_interlock = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "ser_ctrl_mode_interlock",
            Description = "",
            Bit = Bits.B15
        });
        this.Flags.Add(TMPERR_TYPE_pfiefer_Counter = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "TMPERR_TYPE_pfiefer_Counter",
            Description = "",
            Bit = Bits.B23
        });
        this.Flags.Add(TMPERRCODE_pfeifer = new CanFlag1B(() => Data, u => Data = u)
        {
            Name = "TMPERRCODE_pfeifer",
            Description = "",
            Bit = Bits.B31
        });
    }
    public CanFlag1B fail { get; }

    public CanFlag1B stopped_speed { get; }

    public CanFlag1B normal_speed { get; }

    public CanFlag1B vent_valve { get; }

    public CanFlag1B start { get; }

    public CanFlag1B serial_enable { get; }

    public CanFlag1B stndby { get; }

    public CanFlag1B half_full_speed { get; }

    public CanFlag1B parallel_mode { get; }

    public CanFlag1B serilal_mode { get; }

    public CanFlag1B invalid_software { get; }

    public CanFlag1B upload_incomplete { get; }

    public CanFlag1B timer_expired { get; }

    public CanFlag1B hard_trip { get; }

    public CanFlag1B termistor_error { get; }

    public CanFlag1B ser_ctrl_mode_interlock { get; }

    public CanFlag1B TMPERR_TYPE_pfiefer_Counter { get; }

    public CanFlag1B TMPERRCODE_pfeifer { get; }
}
