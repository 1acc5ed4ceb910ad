/*
 * Defines the CAN parameter catalogue for several panel boards as small classes, each built only
 * through its constructor. Every class sets a Name, a numeric Id, a Description and a
 * TransferMode, then either adds bit flags or sets a pair of conversion formulas. Flag parameters
 * derive from CanFlagsParam1B or CanFlagsParam2B, and each flag reads and writes the owning
 * parameter's Data through getter and setter lambdas, so all flags of one parameter share that one
 * value. Numeric parameters derive from CanNumberParam and describe scaling with Formula and
 * DestFormula expression strings. Nothing here holds state beyond what the base classes keep.
 */
using Rennodex.Panel.MSD.Model;
using System;

namespace Rennodex.Panel.Msd
{
    #region Param_.NET

    #region FCTRL_REQVERSION_203

    /// <summary>
    /// Version request for the FCTRL board: three single-bit flags packed into one shared Data
    /// value. The bit layout matches the FS150 and LSS version requests further down, so a change
    /// to one is usually wanted in all three.
    /// </summary>
    internal class FCTRL_REQVERSION_203_Param : CanFlagsParam1B
    {
        public FCTRL_REQVERSION_203_Param()
        {
            // Name repeats the class prefix and Id repeats its numeric suffix. Both are assigned
            // in the constructor, so every instance carries them from creation.
            Name = "FCTRL_REQVERSION_203";
            Id = 203;
            Description = @"Запрос версии";
            // RxReq is used alone here, as on every request parameter in this file, while
            // parameters that carry settings use Rx combined with TxOD.
            TransferMode = TransferMode.RxReq;

            // The assignment sits inside the Flags.Add call, so the same flag object goes into the
            // Flags collection and into the get-only property. The lambdas capture this parameter,
            // so the flag always sees the current Data value rather than a copy taken at
            // construction.
            Flags.Add(SerialReq = new(() => Data, u => Data = u)
            {
                Name = "SerialReq",
                Description = @"",
                Bit = Bits.B0
            });
            Flags.Add(VerReq = new(() => Data, u => Data = u)
            {
                Name = "VerReq",
                Description = @"Программная версия",
                Bit = Bits.B1
            });
            Flags.Add(SoftVersion = new(() => Data, u => Data = u)
            {
                Name = "SoftVersion",
                Description = @"",
                Bit = Bits.B16
            });
        }

        /// <summary>
        /// Get-only properties are assigned once, in the constructor, and give callers typed access
        /// to the flags also held in Flags.
        /// </summary>
        public CanFlag1B SerialReq { get; }
        public CanFlag1B VerReq { get; }
        public CanFlag1B SoftVersion { get; }
    }

    #endregion

    #region FCTRL_ENFIL_205

    /// <summary>
    /// Filament enable uses the two-bit flag form: each flag names an OnBit and an OffBit rather
    /// than a single Bit.
    /// </summary>
    internal class FCTRL_ENFIL_205_Param : CanFlagsParam2B
    {
        public FCTRL_ENFIL_205_Param()
        {
            Name = "FCTRL_ENFIL_205";
            Id = 205;
            Description = @"Разрешение включения филамента";
            // TransferMode is combined with bitwise OR, so both the Rx and the TxOD modes are set
            // on the one value.
            TransferMode = TransferMode.Rx | TransferMode.TxOD;

            // FIL takes bits B0 and B1 of Data. These are the only bits this parameter defines.
            Flags.Add(FIL = new(() => Data, u => Data = u)
            {
                Name = "FIL",
                Description = @"",
                OnBit = Bits.B0,
                OffBit = Bits.B1
            });
        }

        public CanFlag2B FIL { get; }
    }

    #endregion

    #region FCTRL_SELFIL_206

    /// <summary>
    /// Filament select has two independent single-bit flags on B0 and B1. This class sets no rule
    /// tying them, so both may be set or both cleared at once.
    /// </summary>
    internal class FCTRL_SELFIL_206_Param : CanFlagsParam1B
    {
        public FCTRL_SELFIL_206_Param()
        {
            Name = "FCTRL_SELFIL_206";
            Id = 206;
            Description = @"Выбор филамента";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;

            Flags.Add(FIL1_ = new(() => Data, u => Data = u)
            {
                Name = "FIL1_",
                Description = @"",
                Bit = Bits.B0
            });
            Flags.Add(FIL2_ = new(() => Data, u => Data = u)
            {
                Name = "FIL2_",
                Description = @"",
                Bit = Bits.B1
            });
        }

        public CanFlag1B FIL1_ { get; }
        public CanFlag1B FIL2_ { get; }
    }

    #endregion

    #region FCTRL_CURRFIL_207

    /// <summary>
    /// Numeric filament-current parameter with identity formulas: a value of 37 stays 37 in both
    /// directions.
    /// </summary>
    internal class FCTRL_CURRFIL_207_Param : CanNumberParam
    {
        public FCTRL_CURRFIL_207_Param()
        {
            Name = "FCTRL_CURRFIL_207";
            Id = 207;

            // Formula is written in X and DestFormula in Y. Here both pass the value through
            // unchanged, unlike the DAC parameters, which scale by 100.
            Formula = "X";
            DestFormula = "Y";

            Description = @"Ток филамента";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }

    #endregion

    #region FCTRL_LED_208

    /// <summary>
    /// LED control holds two two-bit flags in one Data value.
    /// </summary>
    internal class FCTRL_LED_208_Param : CanFlagsParam2B
    {
        public FCTRL_LED_208_Param()
        {
            Name = "FCTRL_LED_208";
            Id = 208;
            Description = @"Управление светодиодами";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;

            Flags.Add(LedA = new(() => Data, u => Data = u)
            {
                Name = "LedA",
                Description = @"",
                OnBit = Bits.B0,
                OffBit = Bits.B1
            });
            // LedB takes B2/B3 while LedA takes B0/B1, so no bit is named by both flags.
            Flags.Add(LedB = new(() => Data, u => Data = u)
            {
                Name = "LedB",
                Description = @"",
                OnBit = Bits.B2,
                OffBit = Bits.B3
            });
        }

        public CanFlag2B LedA { get; }
        public CanFlag2B LedB { get; }
    }

    #endregion

    #region FCTRL_CLR_TIME_FIL_ON_209

    /// <summary>
    /// Filament run-time reset: one bit on B0, with the Rx mode only and no TxOD.
    /// </summary>
    internal class FCTRL_CLR_TIME_FIL_ON_209_Param : CanFlagsParam1B
    {
        public FCTRL_CLR_TIME_FIL_ON_209_Param()
        {
            Name = "FCTRL_CLR_TIME_FIL_ON_209";
            Id = 209;
            Description = @"Сброс времени работы филамента";
            TransferMode = TransferMode.Rx;

            // Clr is the only flag, so any other bits of Data have no named meaning in this
            // parameter.
            Flags.Add(Clr = new(() => Data, u => Data = u)
            {
                Name = "Clr",
                Description = @"",
                Bit = Bits.B0
            });
        }

        public CanFlag1B Clr { get; }
    }

    #endregion

    #region FS150_CMD_261

    /// <summary>
    /// Control command for the FS150 board with a single WriteSerial bit on B0. LSS_CMD_281 has the
    /// same layout.
    /// </summary>
    internal class FS150_CMD_261_Param : CanFlagsParam1B
    {
        public FS150_CMD_261_Param()
        {
            Name = "FS150_CMD_261";
            Id = 261;
            Description = @"Команды управления";
            TransferMode = TransferMode.Rx;

            Flags.Add(WriteSerial = new(() => Data, u => Data = u)
            {
                Name = "WriteSerial",
                Description = @"",
                Bit = Bits.B0
            });
        }

        public CanFlag1B WriteSerial { get; }
    }

    #endregion

    #region FS150_REQPARAM_262

    /// <summary>
    /// FS150 parameter request: RxReq mode with one ReqParam bit on B0, the same shape as
    /// LSS_REQPARAM_282.
    /// </summary>
    internal class FS150_REQPARAM_262_Param : CanFlagsParam1B
    {
        public FS150_REQPARAM_262_Param()
        {
            Name = "FS150_REQPARAM_262";
            Id = 262;
            Description = @"Запрос параметров";
            TransferMode = TransferMode.RxReq;

            Flags.Add(ReqParam = new(() => Data, u => Data = u)
            {
                Name = "ReqParam",
                Description = @"",
                Bit = Bits.B0
            });
        }

        public CanFlag1B ReqParam { get; }
    }

    #endregion

    #region FS150_REQVERSION_263

    /// <summary>
    /// Same three-flag layout as FCTRL_REQVERSION_203: SerialReq on B0, VerReq on B1 and
    /// SoftVersion on B16.
    /// </summary>
    internal class FS150_REQVERSION_263_Param : CanFlagsParam1B
    {
        public FS150_REQVERSION_263_Param()
        {
            Name = "FS150_REQVERSION_263";
            Id = 263;
            Description = @"Запрос версии";
            TransferMode = TransferMode.RxReq;

            Flags.Add(SerialReq = new(() => Data, u => Data = u)
            {
                Name = "SerialReq",
                Description = @"",
                Bit = Bits.B0
            });
            Flags.Add(VerReq = new(() => Data, u => Data = u)
            {
                Name = "VerReq",
                Description = @"Программная версия",
                Bit = Bits.B1
            });
            Flags.Add(SoftVersion = new(() => Data, u => Data = u)
            {
                Name = "SoftVersion",
                Description = @"",
                Bit = Bits.B16
            });
        }

        public CanFlag1B SerialReq { get; }
        public CanFlag1B VerReq { get; }
        public CanFlag1B SoftVersion { get; }
    }

    #endregion

    #region FS150_DAC1_264

    /// <summary>
    /// First of the FS150 voltage DACs. These are numeric parameters scaled by a factor of 100.
    /// </summary>
    internal class FS150_DAC1_264_Param : CanNumberParam
    {
        public FS150_DAC1_264_Param()
        {
            Name = "FS150_DAC1_264";
            Id = 264;

            // The two expressions undo each other: 12345 through X/100 gives 123.45, and 123.45
            // through Y*100 gives 12345 again.
            Formula = "X/100";
            DestFormula = "Y*100";

            // At the scale above, the widest described range of ±300 V corresponds to ±30000
            // through Y*100, and the ±150 V range to ±15000.
            Description = @"Напряжение (Газ: [-150V..+150V], Жидк: [-300V..+300V])";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }

    #endregion

    #region FS150_DAC2_265

    /// <summary>
    /// DAC2 through DAC15 repeat DAC1's formulas, description and mode. They differ only in Name
    /// and Id, and the Ids run from 265 to 279, with 278 taken by the on/off command.
    /// </summary>
    internal class FS150_DAC2_265_Param : CanNumberParam
    {
        public FS150_DAC2_265_Param()
        {
            Name = "FS150_DAC2_265";
            Id = 265;

            Formula = "X/100";
            DestFormula = "Y*100";

            Description = @"Напряжение (Газ: [-150V..+150V], Жидк: [-300V..+300V])";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }

    #endregion

    #region FS150_DAC3_266

    /// <summary>
    /// Same settings as DAC1 and DAC2: divide by 100 in Formula and multiply by 100 in DestFormula,
    /// with Rx and TxOD modes.
    /// </summary>
    internal class FS150_DAC3_266_Param : CanNumberParam
    {
        public FS150_DAC3_266_Param()
        {
            Name = "FS150_DAC3_266";
            Id = 266;

            Formula = "X/100";
            DestFormula = "Y*100";

            Description = @"Напряжение (Газ: [-150V..+150V], Жидк: [-300V..+300V])";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }

    #endregion

    #region FS150_DAC4_267

    internal class FS150_DAC4_267_Param : CanNumberParam
    {
        public FS150_DAC4_267_Param()
        {
            Name = "FS150_DAC4_267";
            Id = 267;

            Formula = "X/100";
            DestFormula = "Y*100";

            Description = @"Напряжение (Газ: [-150V..+150V], Жидк: [-300V..+300V])";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }

    #endregion

    #region FS150_DAC5_268

    /// <summary>
    /// Same scaling again. A change to the voltage scale has to be repeated in each FS150 DAC
    /// class, since each one sets its own formulas.
    /// </summary>
    internal class FS150_DAC5_268_Param : CanNumberParam
    {
        public FS150_DAC5_268_Param()
        {
            Name = "FS150_DAC5_268";
            Id = 268;

            Formula = "X/100";
            DestFormula = "Y*100";

            Description = @"Напряжение (Газ: [-150V..+150V], Жидк: [-300V..+300V])";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }

    #endregion

    #region FS150_DAC6_269

    internal class FS150_DAC6_269_Param : CanNumberParam
    {
        public FS150_DAC6_269_Param()
        {
            Name = "FS150_DAC6_269";
            Id = 269;

            Formula = "X/100";
            DestFormula = "Y*100";

            Description = @"Напряжение (Газ: [-150V..+150V], Жидк: [-300V..+300V])";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }

    #endregion

    #region FS150_DAC7_270

    internal class FS150_DAC7_270_Param : CanNumberParam
    {
        public FS150_DAC7_270_Param()
        {
            Name = "FS150_DAC7_270";
            Id = 270;

            Formula = "X/100";
            DestFormula = "Y*100";

            Description = @"Напряжение (Газ: [-150V..+150V], Жидк: [-300V..+300V])";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }

    #endregion

    #region FS150_DAC8_271

    internal class FS150_DAC8_271_Param : CanNumberParam
    {
        public FS150_DAC8_271_Param()
        {
            Name = "FS150_DAC8_271";
            Id = 271;

            Formula = "X/100";
            DestFormula = "Y*100";

            Description = @"Напряжение (Газ: [-150V..+150V], Жидк: [-300V..+300V])";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }

    #endregion

    #region FS150_DAC9_272

    /// <summary>
    /// Id 272 sits in the consecutive run that starts at 264 for DAC1.
    /// </summary>
    internal class FS150_DAC9_272_Param : CanNumberParam
    {
        public FS150_DAC9_272_Param()
        {
            Name = "FS150_DAC9_272";
            Id = 272;

            Formula = "X/100";
            DestFormula = "Y*100";

            Description = @"Напряжение (Газ: [-150V..+150V], Жидк: [-300V..+300V])";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }

    #endregion

    #region FS150_DAC10_273

    internal class FS150_DAC10_273_Param : CanNumberParam
    {
        public FS150_DAC10_273_Param()
        {
            Name = "FS150_DAC10_273";
            Id = 273;

            Formula = "X/100";
            DestFormula = "Y*100";

            Description = @"Напряжение (Газ: [-150V..+150V], Жидк: [-300V..+300V])";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }

    #endregion

    #region FS150_DAC11_274

    internal class FS150_DAC11_274_Param : CanNumberParam
    {
        public FS150_DAC11_274_Param()
        {
            Name = "FS150_DAC11_274";
            Id = 274;

            Formula = "X/100";
            DestFormula = "Y*100";

            Description = @"Напряжение (Газ: [-150V..+150V], Жидк: [-300V..+300V])";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }

    #endregion

    #region FS150_DAC12_275

    /// <summary>
    /// DAC12 takes Id 275, following DAC11 at 274.
    /// </summary>
    internal class FS150_DAC12_275_Param : CanNumberParam
    {
        public FS150_DAC12_275_Param()
        {
            Name = "FS150_DAC12_275";
            Id = 275;

            Formula = "X/100";
            DestFormula = "Y*100";

            Description = @"Напряжение (Газ: [-150V..+150V], Жидк: [-300V..+300V])";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }

    #endregion

    #region FS150_DAC13_276

    internal class FS150_DAC13_276_Param : CanNumberParam
    {
        public FS150_DAC13_276_Param()
        {
            Name = "FS150_DAC13_276";
            Id = 276;

            Formula = "X/100";
            DestFormula = "Y*100";

            Description = @"Напряжение (Газ: [-150V..+150V], Жидк: [-300V..+300V])";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }

    #endregion

    #region FS150_DAC14_277

    internal class FS150_DAC14_277_Param : CanNumberParam
    {
        public FS150_DAC14_277_Param()
        {
            Name = "FS150_DAC14_277";
            Id = 277;

            Formula = "X/100";
            DestFormula = "Y*100";

            Description = @"Напряжение (Газ: [-150V..+150V], Жидк: [-300V..+300V])";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }

    #endregion

    #region FS150_ON_OFF_CMD_278

    /// <summary>
    /// FS150 on/off command: a two-bit flag parameter whose only defined flag is SRC.
    /// </summary>
    internal class FS150_ON_OFF_CMD_278_Param : CanFlagsParam2B
    {
        public FS150_ON_OFF_CMD_278_Param()
        {
            Name = "FS150_ON_OFF_CMD_278";
            Id = 278;
            Description = @"Биты 0-1: Управление питанием источников напряжения; Биты 2-3: Переключение внешнего(бит2) и внутренного(бит3) управления";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;

            // SRC takes B0 and B1 as its on and off bits, matching the bits 0–1 part of the
            // description.
            Flags.Add(SRC = new(() => Data, u => Data = u)
            {
                Name = "SRC",
                Description = @"",
                OnBit = Bits.B0,
                OffBit = Bits.B1
            });
        }

        public CanFlag2B SRC { get; }
    }

    #endregion

    #region FS150_DAC15_279

    /// <summary>
    /// DAC15 takes Id 279, after the on/off command at 278, with the same ×100 scaling as DAC1.
    /// </summary>
    internal class FS150_DAC15_279_Param : CanNumberParam
    {
        public FS150_DAC15_279_Param()
        {
            Name = "FS150_DAC15_279";
            Id = 279;

            Formula = "X/100";
            DestFormula = "Y*100";

            Description = @"Напряжение (Газ: [-150V..+150V], Жидк: [-300V..+300V])";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }

    #endregion

    #region FS150_DAC16_72

    /// <summary>
    /// Unlike DAC1–DAC15, this parameter's Id is 72, which matches the numeric suffix of its Name.
    /// Its formulas and mode are the same as theirs.
    /// </summary>
    internal class FS150_DAC16_72_Param : CanNumberParam
    {
        public FS150_DAC16_72_Param()
        {
            Name = "FS150_DAC16_72";
            Id = 72;

            Formula = "X/100";
            DestFormula = "Y*100";

            Description = @"Напряжение (Газ: [-150V..+150V], Жидк: [-300V..+300V])";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }

    #endregion

    #region LSS_CMD_281

    /// <summary>
    /// LSS control command, laid out like FS150_CMD_261: one WriteSerial bit on B0 with the Rx mode
    /// only.
    /// </summary>
    internal class LSS_CMD_281_Param : CanFlagsParam1B
    {
        public LSS_CMD_281_Param()
        {
            Name = "LSS_CMD_281";
            Id = 281;
            Description = @"Команды управления";
            TransferMode = TransferMode.Rx;

            Flags.Add(WriteSerial = new(() => Data, u => Data = u)
            {
                Name = "WriteSerial",
                Description = @"",
                Bit = Bits.B0
            });
        }

        public CanFlag1B WriteSerial { get; }
    }

    #endregion

    #region LSS_REQPARAM_282

    /// <summary>
    /// LSS parameter request, laid out like FS150_REQPARAM_262: RxReq mode with one ReqParam bit on
    /// B0.
    /// </summary>
    internal class LSS_REQPARAM_282_Param : CanFlagsParam1B
    {
        public LSS_REQPARAM_282_Param()
        {
            Name = "LSS_REQPARAM_282";
            Id = 282;
            Description = @"Запрос параметров";
            TransferMode = TransferMode.RxReq;

            Flags.Add(ReqParam = new(() => Data, u => Data = u)
            {
                Name = "ReqParam",
                Description = @"",
                Bit = Bits.B0
            });
        }

        public CanFlag1B ReqParam { get; }
    }

    #endregion

    #region LSS_REQVERSION_283

    /// <summary>
    /// LSS version request with the same three-flag layout as the FCTRL and FS150 version requests.
    /// </summary>
    internal class LSS_REQVERSION_283_Param : CanFlagsParam1B
    {
        public LSS_REQVERSION_283_Param()
        {
            Name = "LSS_REQVERSION_283";
            Id = 283;
            Description = @"Запрос версии";
            TransferMode = TransferMode.RxReq;

            Flags.Add(SerialReq = new(() => Data, u => Data = u)
            {
                Name = "SerialReq",
                Description = @"",
                Bit = Bits.B0
            });
            Flags.Add(VerReq = new(() => Data, u => Data = u)
            {
                Name = "VerReq",
                Description = @"Программная версия",
                Bit = Bits.B1
            });
            // SoftVersion uses B16, as in the other two version-request classes.
            Flags.Add(SoftVersion = new(() => Data, u => Data = u)
            {
                Name = "SoftVersion",
                Description = @"",
                Bit = Bits.B16
            });
        }

        public CanFlag1B SerialReq { get; }
        public CanFlag1B VerReq { get; }
        public CanFlag1B SoftVersion { get; }
    }

    #endregion

    #region LSS_DAC_3KV_284

    /// <summary>
    /// LSS 3 kV multiplier setting with identity formulas, so 1500 stays 1500 both ways, unlike the
    /// MV channels that follow.
    /// </summary>
    internal class LSS_DAC_3KV_284_Param : CanNumberParam
    {
        public LSS_DAC_3KV_284_Param()
        {
            Name = "LSS_DAC_3KV_284";
            Id = 284;

            // X and Y map straight through here. Any scaling for this channel would have to be
            // added in these two strings.
            Formula = "X";
            DestFormula = "Y";

            Description = @"Напряжение умножителя (источник 3kV)";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }

    #endregion

    #region LSS_DAC_MV1_285

    /// <summary>
    /// First of the LSS MV channels, using the same ×100 scaling as the FS150 DACs: 250 through
    /// X/100 gives 2.5.
    /// </summary>
    internal class LSS_DAC_MV1_285_Param : CanNumberParam
    {
        public LSS_DAC_MV1_285_Param()
        {
            Name = "LSS_DAC_MV1_285";
            Id = 285;

            Formula = "X/100";
            DestFormula = "Y*100";

            Description = @"MV1";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }

    #endregion

    #region LSS_DAC_MV2_286

    /// <summary>
    /// MV2 repeats MV1's settings under Id 286.
    /// </summary>
    internal class LSS_DAC_MV2_286_Param : CanNumberParam
    {
        public LSS_DAC_MV2_286_Param()
        {
            Name = "LSS_DAC_MV2_286";
            Id = 286;

            Formula = "X/100";
            DestFormula = "Y*100";

            Description = @"MV2";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }

    #endregion

    #region LSS_DAC_MV3_287

    internal class LSS_DAC_MV3_287_Param : CanNumberParam
    {
        public LSS_DAC_MV3_287_Param()
        {
            Name = "LSS_DAC_MV3_287";
            Id = 287;

            Formula = "X/100";
            DestFormula = "Y*100";

            Description = @"MV3";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }

    #endregion

    #region LSS_DAC_MV4_288

    /// <summary>
    /// MV4 takes Id 288. The LSS numeric parameters run from 284 to 292 without gaps.
    /// </summary>
    internal class LSS_DAC_MV4_288_Param : CanNumberParam
    {
        public LSS_DAC_MV4_288_Param()
        {
            Name = "LSS_DAC_MV4_288";
            Id = 288;

            Formula = "X/100";
            DestFormula = "Y*100";

            Description = @"MV4";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }

    #endregion

    #region LSS_DAC_EE_289

    /// <summary>
    /// The EE channel shares the ×100 scaling, and its description is only the channel label.
    /// </summary>
    internal class LSS_DAC_EE_289_Param : CanNumberParam
    {
        public LSS_DAC_EE_289_Param()
        {
            Name = "LSS_DAC_EE_289";
            Id = 289;

            Formula = "X/100";
            DestFormula = "Y*100";

            Description = @"EE";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }

    #endregion

    #region LSS_DAC_MV10_290

    /// <summary>
    /// MV10 follows EE at Id 290, even though its label jumps from MV4 to MV10.
    /// </summary>
    internal class LSS_DAC_MV10_290_Param : CanNumberParam
    {
        public LSS_DAC_MV10_290_Param()
        {
            Name = "LSS_DAC_MV10_290";
            Id = 290;

            Formula = "X/100";
            DestFormula = "Y*100";

            Description = @"MV10";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }

    #endregion

    #region LSS_DAC_MV11_291

    /// <summary>
    /// MV11 takes Id 291, with the same formulas and mode as the other MV channels.
    /// </summary>
    internal class LSS_DAC_MV11_291_Param : CanNumberParam
    {
        public LSS_DAC_MV11_291_Param()
        {
            Name = "LSS_DAC_MV11_291";
            Id = 291;

            Formula = "X/100";
            DestFormula = "Y*100";

            Description = @"MV11";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }

    #endregion

    #region LSS_DAC_HV4_292

    /// <summary>
    /// Last LSS channel: identity formulas like the 3 kV setting at 284, so its values are not
    /// divided by 100.
    /// </summary>
    internal class LSS_DAC_HV4_292_Param : CanNumberParam
    {
        public LSS_DAC_HV4_292_Param()
        {
            Name = "LSS_DAC_HV4_292";
            Id = 292;

            Formula = "X";
            DestFormula = "Y";

            Description = @"MX2.5PN (для жидкостного)";
            TransferMode = TransferMode.Rx | TransferMode.TxOD;
        }
    }

    #endregion

    #endregion
}
