/*
 * Defines request parameter 302 as ten named flags over the shared Data value, on bits B0 through
 * B9 in order. The constructor first sets the identity fields and the RxReq transfer mode. It then
 * creates each flag with getter and setter lambdas on Data, assigns it to its get-only property
 * and passes it to Flags.Add in one expression. Flags therefore holds the flags in ascending bit
 * order, the same order as the property declarations.
 */
using System;

namespace Rennodex.Panel.Msd
{
    class VGH_MASTER_REQ_302_Param : Rennodex.Panel.MSD.Model.CanFlagsParam1B
    {
        public VGH_MASTER_REQ_302_Param() 
        {
            this.Name = "VGH_MASTER_REQ_302";
            this.Id = 302;
            this.Description= "запрос заданных значений/версии";
            // RxReq is used here on its own, unlike the plain Rx of parameters 300 and 301 and the
            // Rx plus TxOD of the number parameters.
            this.TransferMode=Rennodex.Panel.MSD.Model.TransferMode.RxReq;
            // The lambdas capture this, so the getter reads Data at the moment it is called and
            // the setter assigns Data directly; all ten flags of this parameter therefore read and
            // write the same Data field rather than holding a value of their own.
            this.Flags.Add(this.Set_req= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "Set_req",
                Description = "запрос заданных значений, кроме того все заданные значения передаются при задании любого параметра",
                Bit= Rennodex.Panel.MSD.Model.Bits.B0
            });

            // T_C_Req, ErrReq, PlugReq, IG_Serial, VGH_Serial_Req, IG_Ver_Req and both ServiceTMP
            // flags have empty descriptions, so only their names and bit positions tell them
            // apart.
            this.Flags.Add(this.T_C_Req= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "T_C_Req",
                Description = "",
                Bit= Rennodex.Panel.MSD.Model.Bits.B1
            });

            this.Flags.Add(this.ErrReq= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "ErrReq",
                Description = "",
                Bit= Rennodex.Panel.MSD.Model.Bits.B2
            });

            this.Flags.Add(this.PlugReq= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "PlugReq",
                Description = "",
                Bit= Rennodex.Panel.MSD.Model.Bits.B3
            });

            this.Flags.Add(this.IG_Serial= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "IG_Serial",
                Description = "",
                Bit= Rennodex.Panel.MSD.Model.Bits.B4
            });

            this.Flags.Add(this.VGH_Serial_Req= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "VGH_Serial_Req",
                Description = "",
                Bit= Rennodex.Panel.MSD.Model.Bits.B5
            });

            this.Flags.Add(this.IG_Ver_Req= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "IG_Ver_Req",
                Description = "",
                Bit= Rennodex.Panel.MSD.Model.Bits.B6
            });

            this.Flags.Add(this.VGH_Ver_Req= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "VGH_Ver_Req",
                Description = "запрос версии",
                Bit= Rennodex.Panel.MSD.Model.Bits.B7
            });

            // B8 and B9 follow B7 with no gap, so the ten flags cover the unbroken range B0 to B9.
            this.Flags.Add(this.ServiceTMP1_= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "ServiceTMP1_",
                Description = "",
                Bit= Rennodex.Panel.MSD.Model.Bits.B8
            });

            this.Flags.Add(this.ServiceTMP2_= new Rennodex.Panel.MSD.Model.CanFlag1B(()=> this.Data, (u)=>this.Data =u)
            {
                Name = "ServiceTMP2_",
                Description = "",
                Bit= Rennodex.Panel.MSD.Model.Bits.B9
            });

        }

        /// <summary>
        /// Get-only auto-properties can be assigned only in the constructor; each gets its value
        /// inside the Flags.Add call above, and nothing afterwards can replace it.
        /// </summary>
        public Rennodex.Panel.MSD.Model.CanFlag1B Set_req { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B T_C_Req { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B ErrReq { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B PlugReq { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B IG_Serial { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B VGH_Serial_Req { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B IG_Ver_Req { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B VGH_Ver_Req { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B ServiceTMP1_ { get; }
        public Rennodex.Panel.MSD.Model.CanFlag1B ServiceTMP2_ { get; }
    }
}
