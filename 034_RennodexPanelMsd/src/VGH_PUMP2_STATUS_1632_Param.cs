/*
 * Declares flags parameter 1632, a Tx status word for the pump. It holds eighteen named flags over
 * one shared Data value. Each flag is built with a getter and a setter lambda that close over the
 * same inherited Data. Reading a flag therefore sees the word most recently stored in Data, and
 * setting one writes Data back for every other flag. Each flag is added to Flags inside the same
 * expression that assigns its read-only property. As a result, the list entry and the property are
 * one object, and code can reach it either by name or by walking Flags.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_PUMP2_STATUS_1632_Param : CanFlagsParam1B {
    public VGH_PUMP2_STATUS_1632_Param() {
      Name = "VGH_PUMP2_STATUS_1632";
      Id = 1632;
      Description = "слово состояния насоса";
      TransferMode = TransferMode.Tx;
      // The flags from B0 through B15 cover sixteen consecutive bits. They are added in bit order,
      // so Flags lists them in the same sequence as the word's low bits.
      Flags.Add(fail = new CanFlag1B(() => Data, u => Data = u) { Name = "fail", Description = "", Bit = Bits.B0 });
      Flags.Add(stopped_speed = new CanFlag1B(() => Data, u => Data = u) { Name = "stopped_speed", Description = "", Bit = Bits.B1 });
      Flags.Add(normal_speed = new CanFlag1B(() => Data, u => Data = u) { Name = "normal_speed", Description = "", Bit = Bits.B2 });
      Flags.Add(vent_valve = new CanFlag1B(() => Data, u => Data = u) { Name = "vent_valve", Description = "", Bit = Bits.B3 });
      Flags.Add(start = new CanFlag1B(() => Data, u => Data = u) { Name = "start", Description = "", Bit = Bits.B4 });
      Flags.Add(serial_enable = new CanFlag1B(() => Data, u => Data = u) { Name = "serial_enable", Description = "", Bit = Bits.B5 });
      Flags.Add(stndby = new CanFlag1B(() => Data, u => Data = u) { Name = "stndby", Description = "", Bit = Bits.B6 });
      Flags.Add(half_full_speed = new CanFlag1B(() => Data, u => Data = u) { Name = "half_full_speed", Description = "", Bit = Bits.B7 });
      Flags.Add(parallel_mode = new CanFlag1B(() => Data, u => Data = u) { Name = "parallel_mode", Description = "", Bit = Bits.B8 });
      Flags.Add(serilal_mode = new CanFlag1B(() => Data, u => Data = u) { Name = "serilal_mode", Description = "", Bit = Bits.B9 });
      Flags.Add(invalid_software = new CanFlag1B(() => Data, u => Data = u) { Name = "invalid_software", Description = "", Bit = Bits.B10 });
      Flags.Add(upload_incomplete = new CanFlag1B(() => Data, u => Data = u) { Name = "upload_incomplete", Description = "", Bit = Bits.B11 });
      Flags.Add(timer_expired = new CanFlag1B(() => Data, u => Data = u) { Name = "timer_expired", Description = "", Bit = Bits.B12 });
      Flags.Add(hard_trip = new CanFlag1B(() => Data, u => Data = u) { Name = "hard_trip", Description = "", Bit = Bits.B13 });
      Flags.Add(termistor_error = new CanFlag1B(() => Data, u => Data = u) { Name = "termistor_error", Description = "", Bit = Bits.B14 });
      Flags.Add(ser_ctrl_mode_interlock = new CanFlag1B(() => Data, u => Data = u) { Name = "ser_ctrl_mode_interlock", Description = "", Bit = Bits.B15 });
      // Only two flags sit above B15, on bits B23 and B31. Bits B16 to B22 and B24 to B30 get no
      // flag, so nothing in Flags reads them.
      Flags.Add(TMPERR_TYPE_pfiefer_Counter = new CanFlag1B(() => Data, u => Data = u) { Name = "TMPERR_TYPE_pfiefer_Counter", Description = "", Bit = Bits.B23 });
      Flags.Add(TMPERRCODE_pfeifer = new CanFlag1B(() => Data, u => Data = u) { Name = "TMPERRCODE_pfeifer", Description = "", Bit = Bits.B31 });
    }
    /// <summary>
    /// These get-only properties are set only in the constructor, so each one keeps the same
    /// CanFlag1B instance that was added to Flags.
    /// </summary>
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
}
