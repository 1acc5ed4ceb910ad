/*
 * Numeric codes of the request functions that the master and frame processor put in, or read from,
 * the second byte of a frame, plus the two register tables.
 */
namespace Rennodex.ModBus.Master
{
    public enum ModBusFuncs
    {
        FuncReadCoils = 0x01,              //1
        FuncReadInputStatus = 0x02,        //2
        FuncReadHoldingRegisters = 0x03,   //3
        FuncReadInputRegisters = 0x04,     //4
        FuncWriteSingleCoil = 0x05,        //5
        FuncWriteSingleRegister = 0x06,    //6
        FuncReadExceptionStatus = 0x07,    //7
        FuncFetchCommEventCtr = 0x0B,      //11
        FuncFetchCommEventLog = 0x0C,      //12
        FuncWriteMultipleCoil = 0x0F,      //15
        FuncWriteMultipleRegister = 0x10,  //16
        FuncReportSlaveId = 0x11,          //17
        FuncReadGeneralReference = 0x14,   //20
        FuncWriteGeneralReference = 0x15,  //21
        FuncMaskWrite_4XRegister = 0x16,   //22
        FuncReadWrite_4XRegisters = 0x17,  //23
        FuncReadFifoQueue = 0x18,          //24
        /// <summary>
        /// 0x81 is 0x01 with bit 0x80 set; the frame processor and ReadHoldingRegisters test for
        /// that bit, or for a value of at least 0x81, rather than for this one value.
        /// </summary>
        FuncError= 0x81,                   //129
        FuncDiagnostics = 0x08,            //8
        FuncReadRegistersEx = 0x19,        //25
    }

    public enum RegistersType
    {
        Holding,
        Input
    }
}
