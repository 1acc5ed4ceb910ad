using System.Text;
using System.IO.Ports;
using Rennodex.Panel.Plugin.Common;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.PassiveDevices.Thermohygrometer.ModBus
{
   #region Типы статусов и ошибок протокола Modbus

   /// <summary>
   /// Типы режимов Modbus протокола (режим связи)
   /// </summary>
   public enum ModBusMode
   {
      /// <summary>
      /// Бинарный режим передачи
      /// </summary>
      Rtu = 0,
      /// <summary>
      /// Текстовый режим передачи
      /// </summary>
      Ascii,
      /// <summary>
      /// TCP
      /// </summary>
      Tcp
   }

   /// <summary>
   /// Типы функций Modbus протокола
   /// </summary>
   public enum ModBusFuncs
   {
      FuncReadCoils = 0x01,
      FuncReadInputStatus = 0x02,
      FuncReadHoldingRegisters = 0x03,
      FuncReadInputRegisters = 0x04,
      FuncWriteSingleCoil = 0x05,
      FuncWriteSingleRegister = 0x06,
      FuncReadExceptionStatus = 0x07,
      FuncFetchCommEventCtr = 0x0B,
      FuncFetchCommEventLog = 0x0C,
      FuncWriteMultipleCoil = 0x0F,
      FuncWriteMultipleRegister = 0x10,
      FuncReportSlaveId = 0x11,
      FuncReadGeneralReference = 0x14,
      FuncWriteGeneralReference = 0x15,
      FuncMaskWrite_4XRegister = 0x16,
      FuncReadWrite_4XRegisters = 0x17,
      FuncReadFifoQueue = 0x18,
      /// <summary>
      /// In Modbus an exception reply sets the high bit (0x80) of the request's function code. So
      /// 0x81 is the exception reply to FuncReadCoils (0x01); other functions' exceptions carry
      /// their own code plus 0x80.
      /// </summary>
      FuncError = 0x81,
      /// <summary>
      /// Every member has an explicit value, so the listing order does not affect the codes sent on
      /// the wire.
      /// </summary>
      FuncDiagnostics = 0x08, //специальная функция
      FuncReadRegistersEx = 0x19,            //расширенная функция чтения регистров
   }

   /// <summary>
   /// Типы возможных результатов выполнения функций обмена данными
   /// </summary>
   public enum ModBusFuncResult
   {
      /// <summary>
      /// Only Ok is pinned to zero; the rest take 1 through 5 by position, so inserting or
      /// reordering members renumbers them.
      /// </summary>
      Ok = 0, ErrorNotConnected, ErrorNotExpectedResponse, ErrorIncorrectCheckSum,
      ErrorResoponseIsTimedOut, ErrorResponse,
   }

   /// <summary>
   /// Типы регистров протокола Modbus
   /// </summary>
   public enum RegistersType { Holding = 0, Input };

   #endregion
}
