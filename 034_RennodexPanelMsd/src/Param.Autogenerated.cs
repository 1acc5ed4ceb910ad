/*
 * Declares a catalogue of CAN parameter classes. Each class only sets its identity and conversion
 * settings in a parameterless constructor that first runs the base constructor. Number parameters
 * derive from CanNumberParam and set Name, Id, Formula, DestFormula, Description and TransferMode.
 * Flag parameters derive from CanFlagsParam1B and also build CanFlag1B objects whose getter and
 * setter lambdas read and write that parameter's own Data, so all flags of one parameter work on
 * one shared value. Every Name ends with the same number that is assigned to Id, and none of these
 * classes holds static state shared between instances.
 */
using Rennodex.Panel.MSD.Model;
using System;
using System.Text.Json.Serialization;
using System.Collections.Concurrent;
using Rennodex.Panel.Msd;

namespace Rennodex.Panel.Msd
{
    /// <summary>
    /// Numeric parameter 1672, whose Russian Description names the remaining oil running time.
    /// Unlike most neighbouring counters, which use the expression X, both Formula and DestFormula
    /// are left empty here.
    /// </summary>
    internal class VGH_PUMP2_OIL_RUNTIMEDUE_1672_Param : CanNumberParam
    {
        public VGH_PUMP2_OIL_RUNTIMEDUE_1672_Param() : base()
        {
            Name = "VGH_PUMP2_OIL_RUNTIMEDUE_1672";
            Id = 1672;
            Formula = "";
            DestFormula = "";
            Description = "масло время работы остаток";
            // TxOD is the only mode set here. Parameter 1700 combines the same TxOD flag with Rx
            // using a bitwise OR.
            TransferMode = TransferMode.TxOD;
        }
    }
    /// <summary>
    /// Its Description names a count of vacuum board switch-ons, and 1682 has exactly the same
    /// Description text, so only Name and Id tell the two parameters apart.
    /// </summary>
    internal class VGH_SWITCH_ON_GLOBAL_1680_Param : CanNumberParam
    {
        public VGH_SWITCH_ON_GLOBAL_1680_Param() : base()
        {
            Name = "VGH_SWITCH_ON_GLOBAL_1680";
            Id = 1680;
            // The formula is the bare variable X, with no scaling factor, as it is in every
            // counter from 1680 to 1695.
            Formula = "X";
            DestFormula = "";
            Description = "количество включений вакуумной платы";
            // This parameter and 1681 are the only ones in the 1680 to 1695 range that set Tx; all
            // the others assign 0.
            TransferMode = TransferMode.Tx;
        }
    }
    internal class VGH_ALL_TIME_1681_Param : CanNumberParam
    {
        public VGH_ALL_TIME_1681_Param() : base()
        {
            Name = "VGH_ALL_TIME_1681";
            Id = 1681;
            Formula = "X";
            DestFormula = "";
            Description = "общее время работы";
            TransferMode = TransferMode.Tx;
        }
    }
    internal class VGH_SWITCH_ON_WORK_1682_Param : CanNumberParam
    {
        public VGH_SWITCH_ON_WORK_1682_Param() : base()
        {
            Name = "VGH_SWITCH_ON_WORK_1682";
            Id = 1682;
            Formula = "X";
            DestFormula = "";
            Description = "количество включений вакуумной платы";
            // C# allows the literal 0 to be assigned to an enum property without a cast, and it
            // leaves no TransferMode flag set. The same 0 is used by every parameter from 1682 to
            // 1695 and by every parameter from 1802 to 1811.
            TransferMode = 0;
        }
    }
    internal class VGH_WORK_TIME_1683_Param : CanNumberParam
    {
        public VGH_WORK_TIME_1683_Param() : base()
        {
            Name = "VGH_WORK_TIME_1683";
            Id = 1683;
            Formula = "X";
            DestFormula = "";
            Description = "общее время работы";
            TransferMode = 0;
        }
    }
    /// <summary>
    /// The TMP1, TMP2 and FVP groups follow one four-entry pattern: starts, run time, oil time and
    /// bearing time. They sit at Ids 1684 to 1687, 1688 to 1691 and 1692 to 1695, so a new entry
    /// must keep both the Name suffix and the Id in step.
    /// </summary>
    internal class VGH_TMP1_STARTS_1684_Param : CanNumberParam
    {
        public VGH_TMP1_STARTS_1684_Param() : base()
        {
            Name = "VGH_TMP1_STARTS_1684";
            Id = 1684;
            Formula = "X";
            DestFormula = "";
            Description = "количество включений ТМН1";
            TransferMode = 0;
        }
    }
    internal class VGH_TMP1_TIME_1685_Param : CanNumberParam
    {
        public VGH_TMP1_TIME_1685_Param() : base()
        {
            Name = "VGH_TMP1_TIME_1685";
            Id = 1685;
            Formula = "X";
            DestFormula = "";
            Description = "время работы ТМН1";
            TransferMode = 0;
        }
    }
    internal class VGH_TMP1_OIL_1686_Param : CanNumberParam
    {
        public VGH_TMP1_OIL_1686_Param() : base()
        {
            Name = "VGH_TMP1_OIL_1686";
            Id = 1686;
            Formula = "X";
            DestFormula = "";
            Description = "время работы масла ТМН1";
            TransferMode = 0;
        }
    }
    internal class VGH_TMP1_BEARING_1687_Param : CanNumberParam
    {
        public VGH_TMP1_BEARING_1687_Param() : base()
        {
            Name = "VGH_TMP1_BEARING_1687";
            Id = 1687;
            Formula = "X";
            DestFormula = "";
            Description = "вреия работы подшипников ТМН1";
            TransferMode = 0;
        }
    }
    internal class VGH_TMP2_STARTS_1688_Param : CanNumberParam
    {
        public VGH_TMP2_STARTS_1688_Param() : base()
        {
            Name = "VGH_TMP2_STARTS_1688";
            Id = 1688;
            Formula = "X";
            DestFormula = "";
            Description = "количество включений ТМН2";
            TransferMode = 0;
        }
    }
    internal class VGH_TMP2_TIME_1689_Param : CanNumberParam
    {
        public VGH_TMP2_TIME_1689_Param() : base()
        {
            Name = "VGH_TMP2_TIME_1689";
            Id = 1689;
            Formula = "X";
            DestFormula = "";
            Description = "время работы ТМН2";
            TransferMode = 0;
        }
    }
    internal class VGH_TMP2_OIL_1690_Param : CanNumberParam
    {
        public VGH_TMP2_OIL_1690_Param() : base()
        {
            Name = "VGH_TMP2_OIL_1690";
            Id = 1690;
            Formula = "X";
            DestFormula = "";
            Description = "время работы масла ТМН2";
            TransferMode = 0;
        }
    }
    internal class VGH_TMP2_BEARING_1691_Param : CanNumberParam
    {
        public VGH_TMP2_BEARING_1691_Param() : base()
        {
            Name = "VGH_TMP2_BEARING_1691";
            Id = 1691;
            Formula = "X";
            DestFormula = "";
            Description = "вреия работы подшипников ТМН2";
            TransferMode = 0;
        }
    }
    internal class VGH_FVP_STARTS_1692_Param : CanNumberParam
    {
        public VGH_FVP_STARTS_1692_Param() : base()
        {
            Name = "VGH_FVP_STARTS_1692";
            Id = 1692;
            Formula = "X";
            DestFormula = "";
            Description = "количество включений ФВН";
            TransferMode = 0;
        }
    }
    internal class VGH_FVP_TIME_1693_Param : CanNumberParam
    {
        public VGH_FVP_TIME_1693_Param() : base()
        {
            Name = "VGH_FVP_TIME_1693";
            Id = 1693;
            Formula = "X";
            DestFormula = "";
            Description = "время работы ФВН";
            TransferMode = 0;
        }
    }
    internal class VGH_FVP_OIL_1694_Param : CanNumberParam
    {
        public VGH_FVP_OIL_1694_Param() : base()
        {
            Name = "VGH_FVP_OIL_1694";
            Id = 1694;
            Formula = "X";
            DestFormula = "";
            Description = "время работы масла ФВН";
            TransferMode = 0;
        }
    }
    internal class VGH_FVP_BEARING_1695_Param : CanNumberParam
    {
        public VGH_FVP_BEARING_1695_Param() : base()
        {
            Name = "VGH_FVP_BEARING_1695";
            Id = 1695;
            Formula = "X";
            DestFormula = "";
            Description = "вреия работы подшипников ФВН";
            TransferMode = 0;
        }
    }
    /// <summary>
    /// This is the only number parameter here with an empty Description. Formula and DestFormula
    /// are empty as well.
    /// </summary>
    internal class VGH_BootIDgoto9_1700_Param : CanNumberParam
    {
        public VGH_BootIDgoto9_1700_Param() : base()
        {
            Name = "VGH_BootIDgoto9_1700";
            Id = 1700;
            Formula = "";
            DestFormula = "";
            Description = "";
            // Rx and TxOD are combined with a bitwise OR into one value, so TransferMode is used
            // as a bit-flag enum, and a parameter can carry several modes at once.
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }
    /// <summary>
    /// Flag parameter 1800. Its Description names a request for set values or the version, and it
    /// maps two named bits, B0 and B7, onto the single Data value.
    /// </summary>
    internal class POWER_MASTER_REQ_SET_1800_Param : CanFlagsParam1B
    {
        public CanFlag1B Set_req { get; }
        public CanFlag1B Ver_Req { get; }

        public POWER_MASTER_REQ_SET_1800_Param() : base()
        {
            Name = "POWER_MASTER_REQ_SET_1800";
            Id = 1800;
            Description = "запрос заданных значений/версии";
            // RxReq appears only on this parameter in this file.
            TransferMode = TransferMode.RxReq;
            // The assignment inside Add does two things: it initialises the get-only Set_req
            // property, which C# allows in a constructor, and it passes the same CanFlag1B
            // instance to Flags. The property and the collection entry therefore refer to one
            // object. The lambdas capture this instance, so Data is read or replaced each time
            // they are called rather than copied at construction.
            Flags.Add(Set_req = new CanFlag1B(() => Data, (u) => Data = u)
            {
                Name = "Set_req",
                Description = "запрос заданных значений, кроме того все заданные значения передаются при задании любого параметра",
                Bit = Bits.B0
            });
            // Only B0 and B7 get named flags on this parameter; bits B1 to B6 have none.
            Flags.Add(Ver_Req = new CanFlag1B(() => Data, (u) => Data = u)
            {
                Name = "Ver_Req",
                Description = "запрос версии",
                Bit = Bits.B7
            });
        }
    }
    /// <summary>
    /// Version number parameter. Like 1672, it uses TxOD with an empty Formula.
    /// </summary>
    internal class POWER_VVERSION_1801_Param : CanNumberParam
    {
        public POWER_VVERSION_1801_Param() : base()
        {
            Name = "POWER_VVERSION_1801";
            Id = 1801;
            Formula = "";
            DestFormula = "";
            Description = "Версия ";
            TransferMode = TransferMode.TxOD;
        }
    }
    /// <summary>
    /// Four power-supply state flags at bits B8 to B11 share one Data value. Only LPPSON has a
    /// Description, and it starts with the same u0102 prefix that appears on two flags of 1811.
    /// </summary>
    internal class POWER_PS_STATE_1802_Param : CanFlagsParam1B
    {
        public CanFlag1B LPPSON { get; }
        /// <summary>
        /// C# identifiers cannot start with a digit, so these two names carry a leading underscore
        /// before the voltage figure.
        /// </summary>
        public CanFlag1B _24VPSON { get; }
        public CanFlag1B _48PSON { get; }
        public CanFlag1B FVPON { get; }

        public POWER_PS_STATE_1802_Param() : base()
        {
            Name = "POWER_PS_STATE_1802";
            Id = 1802;
            Description = "состояние включения источников питания";
            TransferMode = 0;
            // Each flag gets its own getter and setter pair, but every pair targets the same Data.
            // The setter lambda replaces Data as a whole with the value it receives.
            Flags.Add(LPPSON = new CanFlag1B(() => Data, (u) => Data = u)
            {
                Name = "LPPSON",
                Description = "u0102:\nсостояние источников питания 1 вкл/0 выкл",
                Bit = Bits.B8
            });
            Flags.Add(_24VPSON = new CanFlag1B(() => Data, (u) => Data = u)
            {
                Name = "_24VPSON",
                Description = "",
                Bit = Bits.B9
            });
            Flags.Add(_48PSON = new CanFlag1B(() => Data, (u) => Data = u)
            {
                Name = "_48PSON",
                Description = "",
                Bit = Bits.B10
            });
            Flags.Add(FVPON = new CanFlag1B(() => Data, (u) => Data = u)
            {
                Name = "FVPON",
                Description = "",
                Bit = Bits.B11
            });
        }
    }
    /// <summary>
    /// The supply voltage readings 1803 to 1810 all use X/100 except 1808, which negates it. Read
    /// as an expression, X/100 turns 330 into 3.3, which matches the 3.3 V standby rail named in
    /// the Description.
    /// </summary>
    internal class POWER_33VSB_1803_Param : CanNumberParam
    {
        public POWER_33VSB_1803_Param() : base()
        {
            Name = "POWER_33VSB_1803";
            Id = 1803;
            // With the divisor of 100, two decimal places of volts are carried in the whole-number
            // X. For example, 500 gives 5.00 for the 5 V standby supply.
            Formula = "X/100";
            DestFormula = "";
            Description = "Питание 3,3V дежурное";
            TransferMode = 0;
        }
    }
    internal class POWER_5VSB_1804_Param : CanNumberParam
    {
        public POWER_5VSB_1804_Param() : base()
        {
            Name = "POWER_5VSB_1804";
            Id = 1804;
            Formula = "X/100";
            DestFormula = "";
            Description = "Питание 5V дежурное";
            TransferMode = 0;
        }
    }
    internal class POWER_5V_1805_Param : CanNumberParam
    {
        public POWER_5V_1805_Param() : base()
        {
            Name = "POWER_5V_1805";
            Id = 1805;
            Formula = "X/100";
            DestFormula = "";
            Description = "Питание 5V";
            TransferMode = 0;
        }
    }
    internal class POWER_12V_1806_Param : CanNumberParam
    {
        public POWER_12V_1806_Param() : base()
        {
            Name = "POWER_12V_1806";
            Id = 1806;
            Formula = "X/100";
            DestFormula = "";
            Description = "Питание 12V";
            TransferMode = 0;
        }
    }
    internal class POWER_15V_1807_Param : CanNumberParam
    {
        public POWER_15V_1807_Param() : base()
        {
            Name = "POWER_15V_1807";
            Id = 1807;
            Formula = "X/100";
            DestFormula = "";
            Description = "Питание 15V";
            TransferMode = 0;
        }
    }
    internal class POWER_15VN_1808_Param : CanNumberParam
    {
        public POWER_15VN_1808_Param() : base()
        {
            Name = "POWER_15VN_1808";
            Id = 1808;
            // The leading minus makes the expression negative for a positive X: 1500 gives -15,
            // matching the -15 V rail in the Description. A change here must keep the sign in the
            // formula.
            Formula = "-X/100";
            DestFormula = "";
            Description = "Питание -15V";
            TransferMode = 0;
        }
    }
    internal class POWER_24V_1809_Param : CanNumberParam
    {
        public POWER_24V_1809_Param() : base()
        {
            Name = "POWER_24V_1809";
            Id = 1809;
            // Same scaling as the other rails, so 2400 gives 24 for the 24 V supply.
            Formula = "X/100";
            DestFormula = "";
            Description = "Питание 24V";
            TransferMode = 0;
        }
    }
    internal class POWER_48V_1810_Param : CanNumberParam
    {
        public POWER_48V_1810_Param() : base()
        {
            Name = "POWER_48V_1810";
            Id = 1810;
            Formula = "X/100";
            DestFormula = "";
            Description = "Питание 48V";
            TransferMode = 0;
        }
    }
    /// <summary>
    /// Power button press kinds, according to the Descriptions, at bits B0, B1 and B2 of one shared
    /// Data value. midPress is the only one of the three without a Description.
    /// </summary>
    internal class POWER_BUTTON_1811_Param : CanFlagsParam1B
    {
        public CanFlag1B shotPress { get; }
        public CanFlag1B midPress { get; }
        public CanFlag1B longPress { get; }

        public POWER_BUTTON_1811_Param() : base()
        {
            Name = "POWER_BUTTON_1811";
            Id = 1811;
            Description = "Нажатие кнопки питания";
            TransferMode = 0;
            // The three press flags use consecutive low bits starting at B0, unlike 1802, whose
            // flags start at B8.
            Flags.Add(shotPress = new CanFlag1B(() => Data, (u) => Data = u)
            {
                Name = "shotPress",
                Description = "u0102:\nкороткое нажатие кнопки питания",
                Bit = Bits.B0
            });
            Flags.Add(midPress = new CanFlag1B(() => Data, (u) => Data = u)
            {
                Name = "midPress",
                Description = "",
                Bit = Bits.B1
            });
            // B2 marks a long press, and no flag is defined for B3 or higher on this parameter.
            Flags.Add(longPress = new CanFlag1B(() => Data, (u) => Data = u)
            {
                Name = "longPress",
                Description = "u0102:\nдлинное нажатие кнопки питания",
                Bit = Bits.B2
            });
        }
    }
}
