/*
 * Keeps two byte images of ModBus register space, one for input registers and one for holding
 * registers, each reachable by its RegistersSet through a MemoryStream over the same array. A read
 * first passes the stream to the register set, then copies the requested span of the array into
 * the event's DataBytes. A write goes the other way, copying DataBytes into the array before the
 * register set works on the stream. Coil and discrete-input requests are answered with an
 * illegal-function error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rennodex.ModBus;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Converter.Logger;

namespace Rennodex.ModBusServer.Model
{
  public class Cache : NotifyPropertyChanged
  {
    private readonly Stream _inputStream;
    private readonly Stream _holdingStream;
    /// <summary>
    /// 131070 bytes hold 65535 registers of two bytes each, so register N occupies bytes 2N and
    /// 2N+1.
    /// </summary>
    private readonly byte[] _inputData = new byte[131070];
    private readonly byte[] _holdingData = new byte[131070];

    public Cache()
    {
      // The streams wrap the arrays rather than copy them, so bytes passed through a stream and
      // bytes moved by Array.Copy are the same memory.
      _inputStream = new MemoryStream(_inputData);
      _holdingStream = new MemoryStream(_holdingData);
    }

    private RegistersSet _inputRegisters = new RegistersSet();
    public RegistersSet HoldingRegisters
    {
      get => _holdingRegisters;
      set => _holdingRegisters = value;
    }

    private RegistersSet _holdingRegisters = new RegistersSet();
    public RegistersSet InputRegisters
    {
      get => _inputRegisters;
      set => _inputRegisters = value;
    }

    /// <summary>
    /// Builds a new array on each access, with input registers first and holding registers after
    /// them.
    /// </summary>
    public ICollection<ModBusParam> AllRegisters => InputRegisters.Concat(HoldingRegisters).ToArray();

    /// <summary>
    /// Чтение холдинговых регистров
    /// </summary>
    public void ReadHoldingRegisters(ref ModBusReadWriteEventArgs e)
    {

      // Example: Address 10 and Quantity 3 give a 6-byte DataBytes taken from bytes 20 to 25 of
      // the holding image. The copy runs after Read, so it sees whatever Read left in the array.
      e.ModBusException = _holdingRegisters.Read(e.Address, e.Quantity, _holdingStream);
      e.DataBytes = new byte[e.Quantity * 2];
      Array.Copy(_holdingData, e.Address * 2, e.DataBytes, 0, e.Quantity * 2);

    }

    /// <summary>
    /// Чтение входных регистров
    /// </summary>
    public void ReadInputRegisters(ref ModBusReadWriteEventArgs e)
    {
     e.ModBusException = _inputRegisters.Read(e.Address, e.Quantity, _inputStream);
     e.DataBytes = new byte[e.Quantity * 2];
     Array.Copy(_inputData, e.Address * 2, e.DataBytes, 0, e.Quantity * 2);
    }

    /// <summary>
    /// Запись одного холдингового регистра
    /// </summary>
    public void WriteSingleRegister(ref ModBusReadWriteEventArgs e)
    {
      ModBusReadWriteEventArgs args = e as ModBusReadWriteEventArgs;
      EventsLogger.Info(this, "Write Holding Address={0} Quantity={1} Data=[{2}]", args.Address, args.Quantity, String.Join(" ", e.DataBytes.Select(b => b.ToString("X2")).ToArray()));

      // Exactly two bytes go to offset Address*2 before Write, so the register set finds the new
      // value when it works on the stream.
      Array.Copy(e.DataBytes, 0, _holdingData, e.Address * 2, 2);
      e.ModBusException = _holdingRegisters.Write(e.Address, e.Quantity, _holdingStream);
    }

    /// <summary>
    /// Запись нескольких холдинговых регистров
    /// </summary>
    public void WriteMultipleRegisters(ref ModBusReadWriteEventArgs e)
    {
      EventsLogger.Info(this, "Write Holding Address={0} Quantity={1} Data=[{2}]", e.Address, e.Quantity, String.Join(" ", e.DataBytes.ToArray().Select(b => b.ToString("X2")).ToArray()));
      // Quantity*2 bytes land at offset Address*2; for example, Address 4 and Quantity 2 fill
      // bytes 8 to 11 before Write runs.
      Array.Copy(e.DataBytes, 0, _holdingData, e.Address * 2, e.Quantity*2);
      e.ModBusException = _holdingRegisters.Write(e.Address, e.Quantity, _holdingStream);
    }

    /// <summary>
    /// Запись нескольких Coil бит
    /// </summary>
    void WriteMultipleCoils(ref ModBusWcfEventArgs e)
    {
      // Coils are not served here; the request is answered as an illegal function.
      Helpers.ModBusErrorHelper.Illegalfunction(e);
    }

    /// <summary>
    /// Запись одного Coil бита
    /// </summary>
    void WriteSingleCoil(ref ModBusWcfEventArgs e)
    {
      Helpers.ModBusErrorHelper.Illegalfunction(e);
    }

    /// <summary>
    /// Чтение Coil бит
    /// </summary>
    void ReadCoils(ref ModBusWcfEventArgs e)
    {
      Helpers.ModBusErrorHelper.Illegalfunction(e);
    }

    /// <summary>
    /// Чтение Input бит
    /// </summary>
    void ReadInputStatus(ref ModBusWcfEventArgs e)
    {
      Helpers.ModBusErrorHelper.Illegalfunction(e);
    }
  }
}
