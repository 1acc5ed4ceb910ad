/*
 * Defines mode parameter 300 as fifteen flags over the shared Data value, built like those of 301
 * and 302 with getter and setter lambdas on Data and stored both in get-only properties and in
 * Flags. They cover B0 through B13 without gaps and then B16, so B14 and B15 have no flag here. By
 * their descriptions, the four ignore flags on B1 to B4 apply only while DebugMode on B0 is set.
 * The six fan flags on B8 to B13 sit after them.
 */
using System;

namespace Rennodex.Panel.Msd
{
    class VGH_MASTER_SET_MODE_300_Param : Rennodex.Panel.MSD.Model.CanFlagsParam1B
    {
        public VGH_MASTER_SET_MODE_300_Param() 
        {
            this.Name = "VGH_MASTER_SET_MODE_300";
            this.Id = 300;
            this.Description= "Задание режимов работы";
            // Plain Rx, as in parameter 301.
            this.TransferMode=Rennodex.Panel.MSD.Model.TransferMode.Rx;
            // DebugMode on B0 gates the ignore bits below according to their descriptions, but
            // this class does not enforce that pairing; each flag can be set on its own.
            this.Flags.Add(this.DebugMode= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "DebugMode",
                Description = "!!!!перевод в режим отладки для разработчика!!! позволяет выставить биты игнорирования нТМН ФВ и напряжений",
                Bit= Rennodex.Panel.MSD.Model.Bits.B0
            });

            this.Flags.Add(this.P1_ignore_fail= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "P1_ignore_fail",
                Description = "игнорирование ТМН1 и его ошибок при выставленном debug режиме",
                Bit= Rennodex.Panel.MSD.Model.Bits.B1
            });

            this.Flags.Add(this.P2_ingore_fail= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "P2_ingore_fail",
                Description = "игнорирование ТМН2 и его ошибок при выставленном debug режиме",
                Bit= Rennodex.Panel.MSD.Model.Bits.B2
            });

            this.Flags.Add(this.fwIgnore= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "fwIgnore",
                Description = "игнорирование показаний конвектрона и его ошибок при выставленном debug режиме",
                Bit= Rennodex.Panel.MSD.Model.Bits.B3
            });

            this.Flags.Add(this.voltIgnore= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "voltIgnore",
                Description = "игнорирование показаний напряжений в debug режиме",
                Bit= Rennodex.Panel.MSD.Model.Bits.B4
            });

            // EEPROM_ERASE on B5 has no description, so only its name and bit identify it.
            this.Flags.Add(this.EEPROM_ERASE= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "EEPROM_ERASE",
                Description = "",
                Bit= Rennodex.Panel.MSD.Model.Bits.B5
            });

            // soft_wd_1_ and reconnEnable_1_ are described as defaulting to 1, but the constructor
            // sets no flag values, so their starting state comes from whatever Data holds.
            this.Flags.Add(this.soft_wd_1_= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "soft_wd_1_",
                Description = "default (1) программый watchdog, разрашает периодически опрос периферии, которая не отвечает, через определенные интервалы времени ",
                Bit= Rennodex.Panel.MSD.Model.Bits.B6
            });

            // reconnEnable_1_ on B7 is the last flag before the fan block; its description says
            // that clearing it makes accumulated module errors lead to an error state instead of
            // reconnecting.
            this.Flags.Add(this.reconnEnable_1_= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "reconnEnable_1_",
                Description = "default (1) разрешение переподключения внутренних модулей, если отключено (0), то при накоплении ошибок мо модулям будет выполнен переход программы в состояние ошибки",
                Bit= Rennodex.Panel.MSD.Model.Bits.B7
            });

            // Fan1_Auto_1_ through Fan6_Auto_1_ take the consecutive bits B8 to B13, one per fan,
            // so fan n sits on bit n+7; for example, Fan4_Auto_1_ is B11. Only Fan1_Auto_1_ has a
            // description, which says that giving a control value takes the fans out of auto mode.
            this.Flags.Add(this.Fan1_Auto_1_= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "Fan1_Auto_1_",
                Description = "перевод управления вентиляторов в авто режим, если установлено, то вентиляторы усправляются по измеренным температурам, при задании упраляющего воздействия, вентиляторы выходят из авто режима",
                Bit= Rennodex.Panel.MSD.Model.Bits.B8
            });

            this.Flags.Add(this.Fan2_Auto_1_= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "Fan2_Auto_1_",
                Description = "",
                Bit= Rennodex.Panel.MSD.Model.Bits.B9
            });

            this.Flags.Add(this.Fan3_Auto_1_= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "Fan3_Auto_1_",
                Description = "",
                Bit= Rennodex.Panel.MSD.Model.Bits.B10
            });

            this.Flags.Add(this.Fan4_Auto_1_= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "Fan4_Auto_1_",
                Description = "",
                Bit= Rennodex.Panel.MSD.Model.Bits.B11
            });

            this.Flags.Add(this.Fan5_Auto_1_= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "Fan5_Auto_1_",
                Description = "",
                Bit= Rennodex.Panel.MSD.Model.Bits.B12
            });

            this.Flags.Add(this.Fan6_Auto_1_= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "Fan6_Auto_1_",
                Description = "",
                Bit= Rennodex.Panel.MSD.Model.Bits.B13
            });

            // GasCorrectionEnable skips B14 and B15 and sits on B16, the highest bit this
            // parameter uses; it has no description.
            this.Flags.Add(this.GasCorrectionEnable= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "GasCorrectionEnable",
                Description = "",
                Bit= Rennodex.Panel.MSD.Model.Bits.B16
            });

        }

        /// <summary>
        /// Get-only properties set once in the constructor through the assignment inside each
        /// Flags.Add call; they are declared in the same order as the flags were added to Flags.
        /// </summary>
        public Rennodex.Panel.MSD.Model.CanFlag1B DebugMode { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B P1_ignore_fail { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B P2_ingore_fail { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B fwIgnore { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B voltIgnore { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B EEPROM_ERASE { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B soft_wd_1_ { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B reconnEnable_1_ { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B Fan1_Auto_1_ { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B Fan2_Auto_1_ { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B Fan3_Auto_1_ { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B Fan4_Auto_1_ { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B Fan5_Auto_1_ { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B Fan6_Auto_1_ { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B GasCorrectionEnable { get; }
    }
}
