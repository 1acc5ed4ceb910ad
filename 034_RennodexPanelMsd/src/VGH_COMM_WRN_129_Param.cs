/*
 * Defines the parameter with Id 0x0081 as a set of named one-bit flags over one shared Data value.
 * The constructor fills in the parameter's Name, Id, Description and TransferMode, then builds one
 * CanFlag1B per bit. Each flag gets a getter and a setter lambda that both go through the
 * inherited Data property, so every flag reads and writes the same word at its own Bit. Each flag
 * is stored in its own read-only property and also added to the inherited Flags collection, so
 * code can reach it by name or by walking the collection.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd
{
    internal class VGH_COMM_WRN_129_Param : CanFlagsParam1B
    {
        public VGH_COMM_WRN_129_Param()
        {
            Name = "VGH_COMM_WRN_129";
            // 0x0081 is 129 in decimal, the same number that ends the Name string.
            Id = 0x0081u;
            Description = "предупреждения по соединениям";

            TransferMode = TransferMode.TxOD;

            // The lambdas capture this instance, so a flag always sees the current Data of this
            // parameter rather than a value taken at construction. Assigning inside the Add call
            // both fills the get-only property and registers the flag.
            Flags.Add(can = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(can), Description = "", Bit = Bits.B0 });
            Flags.Add(adc = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(adc), Description = "", Bit = Bits.B1 });
            Flags.Add(fan = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(fan), Description = "", Bit = Bits.B2 });
            Flags.Add(valve = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(valve), Description = "", Bit = Bits.B3 });
            Flags.Add(PSTS = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(PSTS), Description = "", Bit = Bits.B4 });
            Flags.Add(VGH_EEPROM = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(VGH_EEPROM), Description = "", Bit = Bits.B5 });
            Flags.Add(IGEEPROM = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(IGEEPROM), Description = "", Bit = Bits.B6 });
            Flags.Add(powerPortExtender = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(powerPortExtender), Description = "", Bit = Bits.B7 });
            Flags.Add(P1_no_ask = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(P1_no_ask), Description = "ТМН не отвечает", Bit = Bits.B8 });
            Flags.Add(P1_wrong_ask = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(P1_wrong_ask), Description = "неправльный ответ", Bit = Bits.B9 });
            Flags.Add(P1_bad_param = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(P1_bad_param), Description = "", Bit = Bits.B10 });
            // Bits B11, B15 and B19 get no flag here, so the P2 group starts at B12 and the later
            // groups start at B16 and B20.
            Flags.Add(P2_no_ask = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(P2_no_ask), Description = "ТМН не отвечает", Bit = Bits.B12});
            Flags.Add(P2_wrong_ask = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(P2_wrong_ask), Description = "неправльный ответ", Bit = Bits.B13 });
            Flags.Add(P2_bad_param = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(P2_bad_param), Description = "", Bit = Bits.B14 });
            Flags.Add(display = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(display), Description = "", Bit = Bits.B16 });
            Flags.Add(dac = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(dac), Description = "", Bit = Bits.B17 });
            Flags.Add(front_panel = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(front_panel), Description = "", Bit = Bits.B18 });
            Flags.Add(crcDevice = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(crcDevice), Description = "", Bit = Bits.B20 });
            Flags.Add(crcCounter = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(crcCounter), Description = "", Bit = Bits.B21 });
            Flags.Add(crcIG = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(crcIG), Description = "", Bit = Bits.B22 });
        }

        /// <summary>
        /// These are get-only auto-properties, so each is assigned once in the constructor above
        /// and cannot be replaced later. Anyone holding a flag reference keeps the same object that
        /// sits in Flags.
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
    }
}
