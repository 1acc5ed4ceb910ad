/*
 * Declares one class per CAN parameter of the VGH unit. Each class fills in the settings inherited
 * from CanNumberParam or CanFlagsParam1B in its constructor: name, numeric Id, a pair of
 * conversion formulas, a Russian description and a TransferMode. The classes cover version and
 * serial numbers, per-channel temperature and gas setpoints, fan PWM and pump power, PID
 * coefficients, temperature limits, pump limits and thermostat types. The classes hold no logic of
 * their own and share no state. The one exception is the valve class, whose sixteen flag objects
 * all read and write that parameter's own Data value.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd
{
    /// <summary>
    /// Version parameter 303 is the only class in this file whose TransferMode is TxOD alone,
    /// without Rx; every class after it combines Rx with TxOD.
    /// </summary>
    class VGH_VERSION_303_Param : CanNumberParam
    {
        public VGH_VERSION_303_Param()
        {
            // In every class here, the number at the end of Name and of the class name matches Id,
            // so a renumbered parameter needs all three changed together.
            Name = "VGH_VERSION_303";
            Id = 303;
            // Both formulas stay empty here, as they do for the other identifier, PID and limit
            // parameters below, rather than being set to a pass-through "X" and "Y" pair.
            Formula = "";
            DestFormula = "";
            // The Russian description means "Version" and ends in a trailing space, as the
            // maximum-temperature descriptions further down also do.
            Description = "Версия ";
            TransferMode = TransferMode.TxOD;
        }
    }

    /// <summary>
    /// Setpoint temperature for channel 1; channels 1 to 5 use consecutive Ids 304 to 308 with the
    /// same scaling.
    /// </summary>
    class VGH_SET_TEMP_CH1_304_Param : CanNumberParam
    {
        public VGH_SET_TEMP_CH1_304_Param()
        {
            Name = "VGH_SET_TEMP_CH1_304";
            Id = 304;
            // Formula divides by 100 and DestFormula multiplies by 100, so the pair are inverses:
            // 2550 through Formula gives 25.5, and 25.5 through DestFormula gives 2550 again. A
            // value with more than two decimals, such as 25.505, does not map to a whole number
            // through DestFormula.
            Formula = "X/100";
            DestFormula = "Y*100";
            Description = "Заданная температура канала 1";
            // TransferMode is combined with a bitwise OR, so the enum works as a set of flags and
            // this parameter carries both the Rx and the TxOD modes.
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    class VGH_SET_TEMP_CH2_305_Param : CanNumberParam
    {
        public VGH_SET_TEMP_CH2_305_Param()
        {
            Name = "VGH_SET_TEMP_CH2_305";
            Id = 305;
            Formula = "X/100";
            DestFormula = "Y*100";
            Description = "Заданная температура канала 2";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    class VGH_SET_TEMP_CH3_306_Param : CanNumberParam
    {
        public VGH_SET_TEMP_CH3_306_Param()
        {
            Name = "VGH_SET_TEMP_CH3_306";
            Id = 306;
            Formula = "X/100";
            DestFormula = "Y*100";
            Description = "Заданная температура канала 3";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    class VGH_SET_TEMP_CH4_307_Param : CanNumberParam
    {
        public VGH_SET_TEMP_CH4_307_Param()
        {
            Name = "VGH_SET_TEMP_CH4_307";
            Id = 307;
            Formula = "X/100";
            DestFormula = "Y*100";
            Description = "Заданная температура канала 4";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    class VGH_SET_TEMP_CH5_308_Param : CanNumberParam
    {
        public VGH_SET_TEMP_CH5_308_Param()
        {
            Name = "VGH_SET_TEMP_CH5_308";
            Id = 308;
            Formula = "X/100";
            DestFormula = "Y*100";
            Description = "Заданная температура канала 5";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    /// <summary>
    /// Setpoint for gas flow or pressure on channel 1, per its description; channels 1 to 4 take
    /// Ids 309 to 312, using the same divide and multiply by 100 pair as the temperature setpoints.
    /// </summary>
    class VGH_SET_GAS_CH1_309_Param : CanNumberParam
    {
        public VGH_SET_GAS_CH1_309_Param()
        {
            Name = "VGH_SET_GAS_CH1_309";
            Id = 309;
            Formula = "X/100";
            DestFormula = "Y*100";
            Description = "Заданный расход/давление канала 1";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    class VGH_SET_GAS_CH2_310_Param : CanNumberParam
    {
        public VGH_SET_GAS_CH2_310_Param()
        {
            Name = "VGH_SET_GAS_CH2_310";
            Id = 310;
            Formula = "X/100";
            DestFormula = "Y*100";
            Description = "Заданный расход/давление канала 2";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    class VGH_SET_GAS_CH3_311_Param : CanNumberParam
    {
        public VGH_SET_GAS_CH3_311_Param()
        {
            Name = "VGH_SET_GAS_CH3_311";
            Id = 311;
            Formula = "X/100";
            DestFormula = "Y*100";
            Description = "Заданный расход/давление канала 3";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    class VGH_SET_GAS_CH4_312_Param : CanNumberParam
    {
        public VGH_SET_GAS_CH4_312_Param()
        {
            Name = "VGH_SET_GAS_CH4_312";
            Id = 312;
            Formula = "X/100";
            DestFormula = "Y*100";
            Description = "Заданный расход/давление канала 4";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    /// <summary>
    /// PWM value for fan 1; fans 1 to 6 take Ids 313 to 318 and use "X" and "Y" as formulas, so a
    /// value of 75 stays 75 in both directions with no scaling.
    /// </summary>
    class VGH_SET_PWM_FAN1_313_Param : CanNumberParam
    {
        public VGH_SET_PWM_FAN1_313_Param()
        {
            Name = "VGH_SET_PWM_FAN1_313";
            Id = 313;
            Formula = "X";
            DestFormula = "Y";
            Description = "Шим для вентилятора 1";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    class VGH_SET_PWM_FAN2_314_Param : CanNumberParam
    {
        public VGH_SET_PWM_FAN2_314_Param()
        {
            Name = "VGH_SET_PWM_FAN2_314";
            Id = 314;
            Formula = "X";
            DestFormula = "Y";
            Description = "Шим для вентилятора 2";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    class VGH_SET_PWM_FAN3_315_Param : CanNumberParam
    {
        public VGH_SET_PWM_FAN3_315_Param()
        {
            Name = "VGH_SET_PWM_FAN3_315";
            Id = 315;
            Formula = "X";
            DestFormula = "Y";
            Description = "Шим для вентилятора 3";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    class VGH_SET_PWM_FAN4_316_Param : CanNumberParam
    {
        public VGH_SET_PWM_FAN4_316_Param()
        {
            Name = "VGH_SET_PWM_FAN4_316";
            Id = 316;
            Formula = "X";
            DestFormula = "Y";
            Description = "Шим для вентилятора 4";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    class VGH_SET_PWM_FAN5_317_Param : CanNumberParam
    {
        public VGH_SET_PWM_FAN5_317_Param()
        {
            Name = "VGH_SET_PWM_FAN5_317";
            Id = 317;
            Formula = "X";
            DestFormula = "Y";
            Description = "Шим для вентилятора 5";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    class VGH_SET_PWM_FAN6_318_Param : CanNumberParam
    {
        public VGH_SET_PWM_FAN6_318_Param()
        {
            Name = "VGH_SET_PWM_FAN6_318";
            Id = 318;
            Formula = "X";
            DestFormula = "Y";
            Description = "Шим для вентилятора 6";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    /// <summary>
    /// Power for pump 1, also passed through unscaled by the "X" and "Y" formulas; pump 2 follows
    /// as Id 320.
    /// </summary>
    class VGH_SET_POWER_PUMP1_319_Param : CanNumberParam
    {
        public VGH_SET_POWER_PUMP1_319_Param()
        {
            Name = "VGH_SET_POWER_PUMP1_319";
            Id = 319;
            Formula = "X";
            DestFormula = "Y";
            Description = "мощность насоса 1";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    class VGH_SET_POWER_PUMP2_320_Param : CanNumberParam
    {
        public VGH_SET_POWER_PUMP2_320_Param()
        {
            Name = "VGH_SET_POWER_PUMP2_320";
            Id = 320;
            Formula = "X";
            DestFormula = "Y";
            Description = "мощность насоса 2";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    /// <summary>
    /// Valve control word 321: one value whose bits each map to a named flag, instead of a single
    /// number.
    /// </summary>
    class VGH_SET_VALVES_321_Param : CanFlagsParam1B
    {
        public VGH_SET_VALVES_321_Param()
        {
            Name = "VGH_SET_VALVES_321";
            Id = 321;
            Description = "клапаны";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
            
            // Each CanFlag1B gets a getter and a setter bound to this parameter's Data, so reading
            // or changing a flag goes through the shared word rather than a copy. Flags are added
            // in bit order, B0 first.
            Flags.Add(ClearCI1_ = new CanFlag1B(()=>Data, u=> Data = u){ Name = "ClearCI1_", Description = "выключение клапана", Bit = Bits.B0 });
            Flags.Add(ClearCI2_ = new CanFlag1B(()=>Data, u=> Data = u){ Name = "ClearCI2_", Description = "", Bit = Bits.B1 });
            Flags.Add(ClearCI3_ = new CanFlag1B(()=>Data, u=> Data = u){ Name = "ClearCI3_", Description = "", Bit = Bits.B2 });
            Flags.Add(ClearVI = new CanFlag1B(()=>Data, u=> Data = u){ Name = "ClearVI", Description = "", Bit = Bits.B3 });
            Flags.Add(ClearCG1_ = new CanFlag1B(()=>Data, u=> Data = u){ Name = "ClearCG1_", Description = "", Bit = Bits.B4 });
            Flags.Add(ClearCG2_ = new CanFlag1B(()=>Data, u=> Data = u){ Name = "ClearCG2_", Description = "", Bit = Bits.B5 });
            Flags.Add(ClearRES1_ = new CanFlag1B(()=>Data, u=> Data = u){ Name = "ClearRES1_", Description = "", Bit = Bits.B6 });
            Flags.Add(ClearRES2_ = new CanFlag1B(()=>Data, u=> Data = u){ Name = "ClearRES2_", Description = "", Bit = Bits.B7 });
            // Bits B8 to B15 are the Set flags, in the same order as the Clear flags; the first
            // description means "valve on". If SetVI on B11 is the only set flag, Data is 1 << 11,
            // which is 2048.
            Flags.Add(SetCI1_ = new CanFlag1B(()=>Data, u=> Data = u){ Name = "SetCI1_", Description = "включение клапана", Bit = Bits.B8 });
            Flags.Add(SetCI2_ = new CanFlag1B(()=>Data, u=> Data = u){ Name = "SetCI2_", Description = "", Bit = Bits.B9 });
            Flags.Add(SetCI3_ = new CanFlag1B(()=>Data, u=> Data = u){ Name = "SetCI3_", Description = "", Bit = Bits.B10 });
            Flags.Add(SetVI = new CanFlag1B(()=>Data, u=> Data = u){ Name = "SetVI", Description = "", Bit = Bits.B11 });
            Flags.Add(SetCG1_ = new CanFlag1B(()=>Data, u=> Data = u){ Name = "SetCG1_", Description = "", Bit = Bits.B12 });
            Flags.Add(SetCG2_ = new CanFlag1B(()=>Data, u=> Data = u){ Name = "SetCG2_", Description = "", Bit = Bits.B13 });
            Flags.Add(SetRES1_ = new CanFlag1B(()=>Data, u=> Data = u){ Name = "SetRES1_", Description = "", Bit = Bits.B14 });
            Flags.Add(SetRES2_ = new CanFlag1B(()=>Data, u=> Data = u){ Name = "SetRES2_", Description = "", Bit = Bits.B15 });
        }

        /// <summary>
        /// These get-only properties are assigned inside the Flags.Add calls in the constructor.
        /// They give callers direct access to a named flag, the same object the Flags list holds,
        /// without searching the list.
        /// </summary>
        public CanFlag1B ClearCI1_ { get; }
        public CanFlag1B ClearCI2_ { get; }
        public CanFlag1B ClearCI3_ { get; }
        public CanFlag1B ClearVI { get; }
        public CanFlag1B ClearCG1_ { get; }
        public CanFlag1B ClearCG2_ { get; }
        public CanFlag1B ClearRES1_ { get; }
        public CanFlag1B ClearRES2_ { get; }
        public CanFlag1B SetCI1_ { get; }
        public CanFlag1B SetCI2_ { get; }
        public CanFlag1B SetCI3_ { get; }
        public CanFlag1B SetVI { get; }
        public CanFlag1B SetCG1_ { get; }
        public CanFlag1B SetCG2_ { get; }
        public CanFlag1B SetRES1_ { get; }
        public CanFlag1B SetRES2_ { get; }

    }

    /// <summary>
    /// Its description means "channel for PID coefficients", which ties it to the proportional,
    /// integral and differential coefficient parameters 323 to 325 that follow.
    /// </summary>
    class VGH_SET_PID_CH_TYPE_322_Param : CanNumberParam
    {
        public VGH_SET_PID_CH_TYPE_322_Param()
        {
            Name = "VGH_SET_PID_CH_TYPE_322";
            Id = 322;
            Formula = "";
            DestFormula = "";
            Description = "канал для ПИД коэфф";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    /// <summary>
    /// Proportional coefficient, sent and received as a raw number because both formulas are empty.
    /// </summary>
    class VGH_SET_PID_PRO_323_Param : CanNumberParam
    {
        public VGH_SET_PID_PRO_323_Param()
        {
            Name = "VGH_SET_PID_PRO_323";
            Id = 323;
            Formula = "";
            DestFormula = "";
            Description = "коэфф проп";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    /// <summary>
    /// Integral coefficient, defined the same way as the proportional one with the next Id.
    /// </summary>
    class VGH_SET_PID_INT_324_Param : CanNumberParam
    {
        public VGH_SET_PID_INT_324_Param()
        {
            Name = "VGH_SET_PID_INT_324";
            Id = 324;
            Formula = "";
            DestFormula = "";
            Description = "коэфф инт";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    /// <summary>
    /// Differential coefficient, the last of the PID group. Ids then jump from 325 to 337, and no
    /// class in this file uses the numbers between them.
    /// </summary>
    class VGH_SET_PID_DIF_325_Param : CanNumberParam
    {
        public VGH_SET_PID_DIF_325_Param()
        {
            Name = "VGH_SET_PID_DIF_325";
            Id = 325;
            Formula = "";
            DestFormula = "";
            Description = "коэфф дифф";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    /// <summary>
    /// Maximum temperature for channel 1, using the same divide and multiply by 100 pair as the
    /// setpoints. Ids 337 to 341 cover channels 1 to 5, and all five share the same description, so
    /// only Name and Id tell them apart.
    /// </summary>
    class VGH_SET_TEMP_MAX_CH1_337_Param : CanNumberParam
    {
        public VGH_SET_TEMP_MAX_CH1_337_Param()
        {
            Name = "VGH_SET_TEMP_MAX_CH1_337";
            Id = 337;
            Formula = "X/100";
            DestFormula = "Y*100";
            Description = "максимальная температура ";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    class VGH_SET_TEMP_MAX_CH2_338_Param : CanNumberParam
    {
        public VGH_SET_TEMP_MAX_CH2_338_Param()
        {
            Name = "VGH_SET_TEMP_MAX_CH2_338";
            Id = 338;
            Formula = "X/100";
            DestFormula = "Y*100";
            Description = "максимальная температура ";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    class VGH_SET_TEMP_MAX_CH3_339_Param : CanNumberParam
    {
        public VGH_SET_TEMP_MAX_CH3_339_Param()
        {
            Name = "VGH_SET_TEMP_MAX_CH3_339";
            Id = 339;
            Formula = "X/100";
            DestFormula = "Y*100";
            Description = "максимальная температура ";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    class VGH_SET_TEMP_MAX_CH4_340_Param : CanNumberParam
    {
        public VGH_SET_TEMP_MAX_CH4_340_Param()
        {
            Name = "VGH_SET_TEMP_MAX_CH4_340";
            Id = 340;
            Formula = "X/100";
            DestFormula = "Y*100";
            Description = "максимальная температура ";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    class VGH_SET_TEMP_MAX_CH5_341_Param : CanNumberParam
    {
        public VGH_SET_TEMP_MAX_CH5_341_Param()
        {
            Name = "VGH_SET_TEMP_MAX_CH5_341";
            Id = 341;
            Formula = "X/100";
            DestFormula = "Y*100";
            Description = "максимальная температура ";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    /// <summary>
    /// Version of the IG unit. Unlike version parameter 303, it includes Rx in its TransferMode.
    /// </summary>
    class VGH_IG_VERSION_342_Param : CanNumberParam
    {
        public VGH_IG_VERSION_342_Param()
        {
            Name = "VGH_IG_VERSION_342";
            Id = 342;
            Formula = "";
            DestFormula = "";
            Description = "Версия IG";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    /// <summary>
    /// Serial number of the VGH unit, stored as a plain number with empty formulas.
    /// </summary>
    class VGH_SERIAL_343_Param : CanNumberParam
    {
        public VGH_SERIAL_343_Param()
        {
            Name = "VGH_SERIAL_343";
            Id = 343;
            Formula = "";
            DestFormula = "";
            Description = "серийный номер VGH";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    /// <summary>
    /// Serial number of the IG unit, defined like the VGH serial above with the next Id.
    /// </summary>
    class VGH_IG_SERIAL_344_Param : CanNumberParam
    {
        public VGH_IG_SERIAL_344_Param()
        {
            Name = "VGH_IG_SERIAL_344";
            Id = 344;
            Formula = "";
            DestFormula = "";
            Description = "серийный номер IG";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    /// <summary>
    /// Maximum pump power in watts, per its description; pump 1 is Id 345 and pump 2 is Id 346,
    /// with identical descriptions.
    /// </summary>
    class VGH_SET_MAX_POWER_PUMP1_345_Param : CanNumberParam
    {
        public VGH_SET_MAX_POWER_PUMP1_345_Param()
        {
            Name = "VGH_SET_MAX_POWER_PUMP1_345";
            Id = 345;
            Formula = "";
            DestFormula = "";
            Description = "Максимальная мощность насоса в Ватт";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    class VGH_SET_MAX_POWER_PUMP2_346_Param : CanNumberParam
    {
        public VGH_SET_MAX_POWER_PUMP2_346_Param()
        {
            Name = "VGH_SET_MAX_POWER_PUMP2_346";
            Id = 346;
            Formula = "";
            DestFormula = "";
            Description = "Максимальная мощность насоса в Ватт";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    /// <summary>
    /// Maximum pump speed in revolutions per minute, per its description; pump 1 is Id 347 and pump
    /// 2 is Id 348. Ids then skip 349.
    /// </summary>
    class VGH_SET_MAX_RPM_PUMP1_347_Param : CanNumberParam
    {
        public VGH_SET_MAX_RPM_PUMP1_347_Param()
        {
            Name = "VGH_SET_MAX_RPM_PUMP1_347";
            Id = 347;
            Formula = "";
            DestFormula = "";
            Description = "Максимальная скорость насоса в об/мин";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    class VGH_SET_MAX_RPM_PUMP2_348_Param : CanNumberParam
    {
        public VGH_SET_MAX_RPM_PUMP2_348_Param()
        {
            Name = "VGH_SET_MAX_RPM_PUMP2_348";
            Id = 348;
            Formula = "";
            DestFormula = "";
            Description = "Максимальная скорость насоса в об/мин";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    /// <summary>
    /// Thermostat type for channel 1. Types 1 to 5 use Ids 350 to 354 with identical descriptions,
    /// so only the number in Name and Id says which channel each belongs to.
    /// </summary>
    class VGH_SET_THERMOSTAT_TYPE_1_350_Param : CanNumberParam
    {
        public VGH_SET_THERMOSTAT_TYPE_1_350_Param()
        {
            Name = "VGH_SET_THERMOSTAT_TYPE_1_350";
            Id = 350;
            Formula = "";
            DestFormula = "";
            Description = "Тип термостата";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    class VGH_SET_THERMOSTAT_TYPE_2_351_Param : CanNumberParam
    {
        public VGH_SET_THERMOSTAT_TYPE_2_351_Param()
        {
            Name = "VGH_SET_THERMOSTAT_TYPE_2_351";
            Id = 351;
            Formula = "";
            DestFormula = "";
            Description = "Тип термостата";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    class VGH_SET_THERMOSTAT_TYPE_3_352_Param : CanNumberParam
    {
        public VGH_SET_THERMOSTAT_TYPE_3_352_Param()
        {
            Name = "VGH_SET_THERMOSTAT_TYPE_3_352";
            Id = 352;
            Formula = "";
            DestFormula = "";
            Description = "Тип термостата";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    class VGH_SET_THERMOSTAT_TYPE_4_353_Param : CanNumberParam
    {
        public VGH_SET_THERMOSTAT_TYPE_4_353_Param()
        {
            Name = "VGH_SET_THERMOSTAT_TYPE_4_353";
            Id = 353;
            Formula = "";
            DestFormula = "";
            Description = "Тип термостата";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

    /// <summary>
    /// Thermostat type 5, Id 354, is the highest Id defined in this file.
    /// </summary>
    class VGH_SET_THERMOSTAT_TYPE_5_354_Param : CanNumberParam
    {
        public VGH_SET_THERMOSTAT_TYPE_5_354_Param()
        {
            Name = "VGH_SET_THERMOSTAT_TYPE_5_354";
            Id = 354;
            Formula = "";
            DestFormula = "";
            Description = "Тип термостата";
            TransferMode = TransferMode.Rx|TransferMode.TxOD;
        }
    }

}
