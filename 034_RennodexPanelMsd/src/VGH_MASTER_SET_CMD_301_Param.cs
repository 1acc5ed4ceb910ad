/*
 * Defines command parameter 301 as fifteen named flags over the shared Data value, built the same
 * way as parameter 302. Each flag gets getter and setter lambdas on Data, is assigned to its
 * get-only property and is appended to Flags in the same expression. The bits are not contiguous:
 * B1 through B9, then B15, then B27 through B31. That leaves B0, B10 to B14 and B16 to B26 without
 * a flag in this parameter. The transfer mode is plain Rx.
 */
using System;

namespace Rennodex.Panel.Msd
{
    class VGH_MASTER_SET_CMD_301_Param : Rennodex.Panel.MSD.Model.CanFlagsParam1B
    {
        public VGH_MASTER_SET_CMD_301_Param() 
        {
            this.Name = "VGH_MASTER_SET_CMD_301";
            this.Id = 301;
            this.Description= "команды управления";
            // Rx alone, without the TxOD flag of the number parameters or the RxReq of parameter
            // 302.
            this.TransferMode=Rennodex.Panel.MSD.Model.TransferMode.Rx;
            // Numbering starts at B1, so no property of this parameter reads or writes B0 of Data.
            this.Flags.Add(this.Pump_Start= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "Pump_Start",
                Description = "старт ТМН1",
                Bit= Rennodex.Panel.MSD.Model.Bits.B1
            });

            // The start and stop commands, like IGOff and IGON, are separate bits rather than one
            // on/off bit, so both of a pair can be set in Data at the same time.
            this.Flags.Add(this.PumpStop= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "PumpStop",
                Description = "стоп ТМН1",
                Bit= Rennodex.Panel.MSD.Model.Bits.B2
            });

            this.Flags.Add(this.IGOff= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "IGOff",
                Description = "выключить измеритель глубокого вакуума",
                Bit= Rennodex.Panel.MSD.Model.Bits.B3
            });

            this.Flags.Add(this.IGON= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "IGON",
                Description = "включить измеритель глубокого вакуума",
                Bit= Rennodex.Panel.MSD.Model.Bits.B4
            });

            this.Flags.Add(this.IGFilSelect= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "IGFilSelect",
                Description = "включить измеритель глубокого вакуума",
                Bit= Rennodex.Panel.MSD.Model.Bits.B5
            });

            this.Flags.Add(this.Clear_warning= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "Clear_warning",
                Description = "очистка предупреждений",
                Bit= Rennodex.Panel.MSD.Model.Bits.B6
            });

            // The fvWaitMode description ties clear_errors on B7 to fvWaitMode on B9: errors are
            // cleared first, and fvWaitMode then leaves the ERROR state.
            this.Flags.Add(this.clear_errors= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "clear_errors",
                Description = "очистка ошибок",
                Bit= Rennodex.Panel.MSD.Model.Bits.B7
            });

            this.Flags.Add(this.StandByMode= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "StandByMode",
                Description = "принудительный перевод в standby режим, насосы остановлены, нагревы выключен и т.д.",
                Bit= Rennodex.Panel.MSD.Model.Bits.B8
            });

            this.Flags.Add(this.fvWaitMode= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "fvWaitMode",
                Description = "принудительный перевод в режим ожидания форвакуума, применяется для выхода из standby или для выхода из режима ERROR после сброса ошибок битом  clear errors ",
                Bit= Rennodex.Panel.MSD.Model.Bits.B9
            });

            // bootLoaderMode jumps to B15, skipping B10 to B14; its place in Flags is just after
            // fvWaitMode, even though the bits in between have no flag.
            this.Flags.Add(this.bootLoaderMode= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "bootLoaderMode",
                Description = "",
                Bit= Rennodex.Panel.MSD.Model.Bits.B15
            });

            // WrCounterEE through IGIgnore_TMP take the consecutive bits B27 to B31, the highest
            // used here, and all five have empty descriptions.
            this.Flags.Add(this.WrCounterEE= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "WrCounterEE",
                Description = "",
                Bit= Rennodex.Panel.MSD.Model.Bits.B27
            });

            this.Flags.Add(this.WriteIGSerial= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "WriteIGSerial",
                Description = "",
                Bit= Rennodex.Panel.MSD.Model.Bits.B28
            });

            this.Flags.Add(this.WrDeviceEE= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "WrDeviceEE",
                Description = "",
                Bit= Rennodex.Panel.MSD.Model.Bits.B29
            });

            this.Flags.Add(this.WriteIDToIG= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "WriteIDToIG",
                Description = "",
                Bit= Rennodex.Panel.MSD.Model.Bits.B30
            });

            this.Flags.Add(this.IGIgnore_TMP= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "IGIgnore_TMP",
                Description = "",
                Bit= Rennodex.Panel.MSD.Model.Bits.B31
            });

        }

        /// <summary>
        /// Get-only properties filled once by the constructor's assignment expressions; their
        /// declaration order matches the order in which the flags were added to Flags.
        /// </summary>
        public Rennodex.Panel.MSD.Model.CanFlag1B Pump_Start { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B PumpStop { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B IGOff { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B IGON { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B IGFilSelect { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B Clear_warning { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B clear_errors { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B StandByMode { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B fvWaitMode { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B bootLoaderMode { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B WrCounterEE { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B WriteIGSerial { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B WrDeviceEE { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B WriteIDToIG { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B IGIgnore_TMP { get; }
    }
}
