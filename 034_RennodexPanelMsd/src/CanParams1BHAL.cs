/*
 * Declares the CAN parameter definitions with ids 115 and 120 to 126, each a CanFlagsParam1B
 * subclass whose constructor sets name, id, description and transfer mode, then registers one
 * CanFlag1B per named bit. Every flag is built with a getter and setter lambda over the owning
 * parameter's Data, so the flags hold no value of their own. Reading a flag reads Data at that
 * moment, and writing one writes Data back on the same instance. Each flag is both added to the
 * inherited Flags list and kept in a get-only property, so the typed handle and the list refer to
 * the same objects. All eight classes use TransferMode.TxOD.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd
{
    /// <summary>
    /// Vacuum device parameter with id 115; it maps eight flags, on bits B0 to B3, B6, B7, B15 and
    /// B23, all over the one Data value.
    /// </summary>
    internal class VGH_PLUG_VAC_115_Param : CanFlagsParam1B
    {
        /// <summary>
        /// The identifying fields are set before any flag is registered; the flag lambdas only run
        /// later, when a flag is read or written, so they see whatever Data holds at that time.
        /// </summary>
        public VGH_PLUG_VAC_115_Param()
        {
            Name = "VGH_PLUG_VAC_115";
            Id = 115; // HEX: 0x73 
            Description = "вакуумные устройства";
            TransferMode = TransferMode.TxOD;

            // The lambdas capture this instance rather than a copy of Data, so a flag created here
            // still follows any later value stored in Data, such as one received for id 115.
            Flags.Add(Pump1_ = new CanFlag1B(() => Data, u => Data = u) { Name = "Pump1_", Description = "", Bit = Bits.B0 });
            Flags.Add(Pump2_ = new CanFlag1B(() => Data, u => Data = u) { Name = "Pump2_", Description = "", Bit = Bits.B1 });
            Flags.Add(CG1_ = new CanFlag1B(() => Data, u => Data = u) { Name = "CG1_", Description = "convectron", Bit = Bits.B2 });
            Flags.Add(CG2_ = new CanFlag1B(() => Data, u => Data = u) { Name = "CG2_", Description = "", Bit = Bits.B3 });
            // Bits B4 and B5 get no flag here, so this parameter gives no named handle for them.
            Flags.Add(IG = new CanFlag1B(() => Data, u => Data = u) { Name = "IG", Description = "", Bit = Bits.B6 });
            Flags.Add(VI = new CanFlag1B(() => Data, u => Data = u) { Name = "VI", Description = "", Bit = Bits.B7 });
            Flags.Add(Pump2_Type = new CanFlag1B(() => Data, u => Data = u) { Name = "Pump2_Type", Description = "u0102:\n0 - NONE\n1 -EDWARDS\n2 -PFEIFFER", Bit = Bits.B15 });
            Flags.Add(Pump1_Type = new CanFlag1B(() => Data, u => Data = u) { Name = "Pump1_Type", Description = "", Bit = Bits.B23 });
        }

        /// <summary>
        /// Each property returns the same object the constructor added to Flags, so changes made
        /// through the property and through the list act on one flag.
        /// </summary>
        public CanFlag1B Pump1_ { get; }
        public CanFlag1B Pump2_ { get; }
        public CanFlag1B CG1_ { get; }
        public CanFlag1B CG2_ { get; }
        public CanFlag1B IG { get; }
        public CanFlag1B VI { get; }
        public CanFlag1B Pump2_Type { get; }
        public CanFlag1B Pump1_Type { get; }
    }

    /// <summary>
    /// First of five temperature warning parameters, ids 120 to 124, one per channel; the five
    /// classes are laid out alike and differ only in Name, Id and Description, so a change to one
    /// channel's bit layout must be repeated in the others to keep them matching.
    /// </summary>
    internal class VGH_TEMP_WRN_CH1_120_Param : CanFlagsParam1B
    {
        public VGH_TEMP_WRN_CH1_120_Param()
        {
            Name = "VGH_TEMP_WRN_CH1_120";
            Id = 120; // HEX: 0x78 
            Description = "предупреждения темп канал 1";
            TransferMode = TransferMode.TxOD;

            // Four warning flags sit on bits B0 to B3; the first two names start with an
            // underscore because the bare words break and short are C# keywords and cannot be used
            // as identifiers.
            Flags.Add(_break = new CanFlag1B(() => Data, u => Data = u) { Name = "_break", Description = "", Bit = Bits.B0 });
            Flags.Add(_short = new CanFlag1B(() => Data, u => Data = u) { Name = "_short", Description = "", Bit = Bits.B1 });
            Flags.Add(no_heat = new CanFlag1B(() => Data, u => Data = u) { Name = "no_heat", Description = "", Bit = Bits.B2 });
            Flags.Add(overheat = new CanFlag1B(() => Data, u => Data = u) { Name = "overheat", Description = "", Bit = Bits.B3 });
        }

        /// <summary>
        /// The underscore stays in the property names for the same reason, and matches the Name
        /// string given to each flag.
        /// </summary>
        public CanFlag1B _break { get; }
        public CanFlag1B _short { get; }
        public CanFlag1B no_heat { get; }
        public CanFlag1B overheat { get; }
    }

    /// <summary>
    /// Channel 2 counterpart of the id 120 layout, under id 121, with the same four flags on the
    /// same bits.
    /// </summary>
    internal class VGH_TEMP_WRN_CH2_121_Param : CanFlagsParam1B
    {
        public VGH_TEMP_WRN_CH2_121_Param()
        {
            Name = "VGH_TEMP_WRN_CH2_121";
            Id = 121; // HEX: 0x79 
            Description = "предупреждения темп канал 2";
            TransferMode = TransferMode.TxOD;

            Flags.Add(_break = new CanFlag1B(() => Data, u => Data = u) { Name = "_break", Description = "", Bit = Bits.B0 });
            Flags.Add(_short = new CanFlag1B(() => Data, u => Data = u) { Name = "_short", Description = "", Bit = Bits.B1 });
            Flags.Add(no_heat = new CanFlag1B(() => Data, u => Data = u) { Name = "no_heat", Description = "", Bit = Bits.B2 });
            Flags.Add(overheat = new CanFlag1B(() => Data, u => Data = u) { Name = "overheat", Description = "", Bit = Bits.B3 });
        }

        public CanFlag1B _break { get; }
        public CanFlag1B _short { get; }
        public CanFlag1B no_heat { get; }
        public CanFlag1B overheat { get; }
    }

    /// <summary>
    /// Channel 3 counterpart, under id 122, with the same four flags on bits B0 to B3.
    /// </summary>
    internal class VGH_TEMP_WRN_CH3_122_Param : CanFlagsParam1B
    {
        public VGH_TEMP_WRN_CH3_122_Param()
        {
            Name = "VGH_TEMP_WRN_CH3_122";
            Id = 122; // HEX: 0x7A 
            Description = "предупреждения темп канал 3";
            TransferMode = TransferMode.TxOD;

            Flags.Add(_break = new CanFlag1B(() => Data, u => Data = u) { Name = "_break", Description = "", Bit = Bits.B0 });
            Flags.Add(_short = new CanFlag1B(() => Data, u => Data = u) { Name = "_short", Description = "", Bit = Bits.B1 });
            Flags.Add(no_heat = new CanFlag1B(() => Data, u => Data = u) { Name = "no_heat", Description = "", Bit = Bits.B2 });
            Flags.Add(overheat = new CanFlag1B(() => Data, u => Data = u) { Name = "overheat", Description = "", Bit = Bits.B3 });
        }

        public CanFlag1B _break { get; }
        public CanFlag1B _short { get; }
        public CanFlag1B no_heat { get; }
        public CanFlag1B overheat { get; }
    }

    /// <summary>
    /// Channel 4 counterpart, under id 123, with the same four flags on bits B0 to B3.
    /// </summary>
    internal class VGH_TEMP_WRN_CH4_123_Param : CanFlagsParam1B
    {
        public VGH_TEMP_WRN_CH4_123_Param()
        {
            Name = "VGH_TEMP_WRN_CH4_123";
            Id = 123; // HEX: 0x7B 
            Description = "предупреждения темп канал 4";
            TransferMode = TransferMode.TxOD;

            Flags.Add(_break = new CanFlag1B(() => Data, u => Data = u) { Name = "_break", Description = "", Bit = Bits.B0 });
            Flags.Add(_short = new CanFlag1B(() => Data, u => Data = u) { Name = "_short", Description = "", Bit = Bits.B1 });
            Flags.Add(no_heat = new CanFlag1B(() => Data, u => Data = u) { Name = "no_heat", Description = "", Bit = Bits.B2 });
            Flags.Add(overheat = new CanFlag1B(() => Data, u => Data = u) { Name = "overheat", Description = "", Bit = Bits.B3 });
        }

        public CanFlag1B _break { get; }
        public CanFlag1B _short { get; }
        public CanFlag1B no_heat { get; }
        public CanFlag1B overheat { get; }
    }


    /// <summary>
    /// Channel 5, id 124, the last of the per-channel temperature warnings; the next id, 125,
    /// starts the gas warnings.
    /// </summary>
    internal class VGH_TEMP_WRN_CH5_124_Param : CanFlagsParam1B
    {
        public VGH_TEMP_WRN_CH5_124_Param()
        {
            Name = "VGH_TEMP_WRN_CH5_124";
            Id = 124; // HEX: 0x7C 
            Description = "предупреждения темп канал 5";
            TransferMode = TransferMode.TxOD;

            Flags.Add(_break = new CanFlag1B(() => Data, u => Data = u) { Name = "_break", Description = "", Bit = Bits.B0 });
            Flags.Add(_short = new CanFlag1B(() => Data, u => Data = u) { Name = "_short", Description = "", Bit = Bits.B1 });
            Flags.Add(no_heat = new CanFlag1B(() => Data, u => Data = u) { Name = "no_heat", Description = "", Bit = Bits.B2 });
            Flags.Add(overheat = new CanFlag1B(() => Data, u => Data = u) { Name = "overheat", Description = "", Bit = Bits.B3 });
        }

        public CanFlag1B _break { get; }
        public CanFlag1B _short { get; }
        public CanFlag1B no_heat { get; }
        public CanFlag1B overheat { get; }
    }

    /// <summary>
    /// Gas warning parameter, id 125, with one flag per gas, numbered 1 to 4, on bits B0 to B3.
    /// </summary>
    internal class VGH_GAS_WRN_125_Param : CanFlagsParam1B
    {
        public VGH_GAS_WRN_125_Param()
        {
            Name = "VGH_GAS_WRN_125";
            Id = 125; // HEX: 0x7D 
            Description = "предупреждения по газам";
            TransferMode = TransferMode.TxOD;

            Flags.Add(NoGas1_ = new CanFlag1B(() => Data, u => Data = u) { Name = "NoGas1_", Description = "", Bit = Bits.B0 });
            Flags.Add(NoGas2_ = new CanFlag1B(() => Data, u => Data = u) { Name = "NoGas2_", Description = "", Bit = Bits.B1 });
            Flags.Add(NoGas3_ = new CanFlag1B(() => Data, u => Data = u) { Name = "NoGas3_", Description = "", Bit = Bits.B2 });
            Flags.Add(NoGas4_ = new CanFlag1B(() => Data, u => Data = u) { Name = "NoGas4_", Description = "", Bit = Bits.B3 });
        }

        public CanFlag1B NoGas1_ { get; }
        public CanFlag1B NoGas2_ { get; }
        public CanFlag1B NoGas3_ { get; }
        public CanFlag1B NoGas4_ { get; }
    }

    /// <summary>
    /// Fan warning parameter, id 126, with six flags on bits B0 to B5; four of the flag
    /// descriptions name the unit a fan belongs to.
    /// </summary>
    internal class VGH_FAN_WRN_126_Param : CanFlagsParam1B
    {
        public VGH_FAN_WRN_126_Param()
        {
            Name = "VGH_FAN_WRN_126";
            Id = 126; // HEX: 0x7E 
            Description = "предупреждения по вентиляторам";
            TransferMode = TransferMode.TxOD;

            Flags.Add(fan1_ = new CanFlag1B(() => Data, u => Data = u) { Name = "fan1_", Description = "ГРЧ1\n", Bit = Bits.B0 });
            Flags.Add(fan2_ = new CanFlag1B(() => Data, u => Data = u) { Name = "fan2_", Description = "ГРЧ2", Bit = Bits.B1 });
            Flags.Add(fan3_ = new CanFlag1B(() => Data, u => Data = u) { Name = "fan3_", Description = "", Bit = Bits.B2 });
            Flags.Add(fan4_ = new CanFlag1B(() => Data, u => Data = u) { Name = "fan4_", Description = "", Bit = Bits.B3 });
            Flags.Add(fan5_ = new CanFlag1B(() => Data, u => Data = u) { Name = "fan5_", Description = "ТМН", Bit = Bits.B4 });
            Flags.Add(fan6_ = new CanFlag1B(() => Data, u => Data = u) { Name = "fan6_", Description = "БП", Bit = Bits.B5 });
        }

        /// <summary>
        /// As in the other classes, these properties are assigned only inside the constructor
        /// expressions that also add them to Flags.
        /// </summary>
        public CanFlag1B fan1_ { get; }
        public CanFlag1B fan2_ { get; }
        public CanFlag1B fan3_ { get; }
        public CanFlag1B fan4_ { get; }
        public CanFlag1B fan5_ { get; }
        public CanFlag1B fan6_ { get; }
    }
}
