/*
 * Describes parameter 105, a set of connection error flags, as a CanFlagsParam1B with a fixed
 * Name, Id, Description and TransferMode. The constructor creates one CanFlag1B per error. It adds
 * each one to the inherited Flags list and also stores it in its own read-only property, so
 * callers can reach a flag by iterating Flags or by name. Every flag gets a getter and setter
 * lambda bound to this instance's Data, so all flags read and write one shared value and differ
 * only in their Bit.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

// Ошибки соединений
internal class VGH_COMM_ERR_105_Param : CanFlagsParam1B
{
    /// <summary>
    /// All flags must be created here because the flag properties are get-only, and no other code
    /// in this class can assign them.
    /// </summary>
    public VGH_COMM_ERR_105_Param()
    {
        Name = "VGH_COMM_ERR_105";
        Id = 105;
        Description = "Соединения";
        TransferMode = TransferMode.TxOD;

        // The assignment inside Add returns the new object, so the property and the Flags entry
        // are the same instance. The lambdas read and write Data on this object each time they
        // run, so a flag sees later changes to Data.
        Flags.Add(can = new CanFlag1B(() => Data, u => Data = u) { Name = "can", Description = "", Bit = Bits.B0 });
        Flags.Add(adc = new CanFlag1B(() => Data, u => Data = u) { Name = "adc", Description = "", Bit = Bits.B1 });
        Flags.Add(fan = new CanFlag1B(() => Data, u => Data = u) { Name = "fan", Description = "", Bit = Bits.B2 });
        Flags.Add(valve = new CanFlag1B(() => Data, u => Data = u) { Name = "valve", Description = "", Bit = Bits.B3 });
        Flags.Add(PSTS = new CanFlag1B(() => Data, u => Data = u) { Name = "PSTS", Description = "", Bit = Bits.B4 });
        Flags.Add(VGH_EEPROM = new CanFlag1B(() => Data, u => Data = u) { Name = "VGH_EEPROM", Description = "", Bit = Bits.B5 });
        Flags.Add(IGEEPROM = new CanFlag1B(() => Data, u => Data = u) { Name = "IGEEPROM", Description = "", Bit = Bits.B6 });
        Flags.Add(powerPortExtender = new CanFlag1B(() => Data, u => Data = u) { Name = "powerPortExtender", Description = "", Bit = Bits.B7 });
        // P1 and P2 use the same three-flag layout four bits apart: B8–B10 for P1 and B12–B14 for
        // P2. No flag here uses B11 or B15.
        Flags.Add(P1_no_ask = new CanFlag1B(() => Data, u => Data = u) { Name = "P1_no_ask", Description = "ТМН не отвечает", Bit = Bits.B8 });
        Flags.Add(P1_wrong_ask = new CanFlag1B(() => Data, u => Data = u) { Name = "P1_wrong_ask", Description = "неправльный ответ", Bit = Bits.B9 });
        Flags.Add(P1_bad_param = new CanFlag1B(() => Data, u => Data = u) { Name = "P1_bad_param", Description = "", Bit = Bits.B10 });

        Flags.Add(P2_no_ask = new CanFlag1B(() => Data, u => Data = u) { Name = "P2_no_ask", Description = "ТМН не отвечает", Bit = Bits.B12 });
        Flags.Add(P2_wrong_ask = new CanFlag1B(() => Data, u => Data = u) { Name = "P2_wrong_ask", Description = "неправльный ответ", Bit = Bits.B13 });
        Flags.Add(P2_bad_param = new CanFlag1B(() => Data, u => Data = u) { Name = "P2_bad_param", Description = "", Bit = Bits.B14 });

        // The remaining flags take B16–B18 and B20–B22, so no flag here uses B19.
        Flags.Add(display = new CanFlag1B(() => Data, u => Data = u) { Name = "display", Description = "", Bit = Bits.B16 });
        Flags.Add(dac = new CanFlag1B(() => Data, u => Data = u) { Name = "dac", Description = "", Bit = Bits.B17 });
        Flags.Add(front_panel = new CanFlag1B(() => Data, u => Data = u) { Name = "front_panel", Description = "", Bit = Bits.B18 });
        Flags.Add(crcDevice = new CanFlag1B(() => Data, u => Data = u) { Name = "crcDevice", Description = "", Bit = Bits.B20 });
        Flags.Add(crcCounter = new CanFlag1B(() => Data, u => Data = u) { Name = "crcCounter", Description = "", Bit = Bits.B21 });
        Flags.Add(crcIG = new CanFlag1B(() => Data, u => Data = u) { Name = "crcIG", Description = "", Bit = Bits.B22 });
    }
   
    #region MSD Flags
    
    /// <summary>
    /// Each property is set once in the constructor and refers to the instance held in Flags.
    /// </summary>
    public CanFlag1B can { get; }
    public CanFlag1B adc { get; }
    public CanFlag1B fan { get; }
    public CanFlag1B valve { get; }

    public CanFlag1B PSTS { get; }

    public CanFlag1B VGH_EEPROM { get; }
    public CanFlag1B IGEEPROM { get; }
    public CanFlag1B powerPortExtender { get; }

    public CanFlag1B P1_no_ask { get; }
    public CanFlag1B P1_wrong_ask { get; }
    public CanFlag1B P1_bad_param { get; }

    public CanFlag1B P2_no_ask { get; }
    public CanFlag1B P2_wrong_ask { get; }
    public CanFlag1B P2_bad_param { get; }

    public CanFlag1B display { get; }
    public CanFlag1B dac { get; }
    public CanFlag1B front_panel { get; }
    public CanFlag1B crcDevice { get; }
    public CanFlag1B crcCounter { get; }
    public CanFlag1B crcIG { get; }

    #endregion
}
