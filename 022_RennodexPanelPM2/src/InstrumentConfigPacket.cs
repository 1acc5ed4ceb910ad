/*
 * Packet 0xF7 describes the instrument's hardware layout: five count bytes, then fixed tables of
 * eight amplifiers, three temperature channels, four gas channels and four valve-type bytes, then
 * a pressure-sensor flag. Serialize walks these in that order for both writing and reading, so the
 * packet is 48 bytes whatever the counts hold. The counts travel only as values and never limit
 * how many table entries are moved, so unused slots are sent too. InstrumentCurrentConfigPacket
 * reuses the whole layout and overrides only Id.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2;

internal class InstrumentConfigPacket : NotifyPropertyChanged, IPacket<byte>
{
    /// <summary>
    /// Measured once from a base instance; the subclass shares this value because its layout is the
    /// same.
    /// </summary>
    private static readonly byte MaxLength = new Lazy<byte>(() => new InstrumentConfigPacket().Length()).Value;
    private const byte ID = 0xF7;

    public void Serialize(Wrapper wrapper)
    {
        wrapper.AsByte(() => AmpNumber, b => AmpNumber = b);
        wrapper.AsByte(() => TempChannelsNumber, b => TempChannelsNumber = b);
        wrapper.AsByte(() => GasChannelsNumber, b => GasChannelsNumber = b);
        wrapper.AsByte(() => TapsNumber, b => TapsNumber = b);
        wrapper.AsByte(() => ValvesNumber, b => ValvesNumber = b);

        // Each amplifier takes three bytes, 24 bytes for all eight slots.
        foreach (var amp in Amps)
        {
            // Copying into a local gives each pair of lambdas its own captured entry.
            var tamp = amp;
            wrapper.AsByte(() => tamp.Address, b => tamp.Address = b);
            wrapper.AsByte(() => tamp.Code, b => tamp.Code = b);
            wrapper.AsByte(() => tamp.Number, b => tamp.Number = b);
        }

        foreach (var tempChannel in TempChannels)
        {
            var tTempChannel = tempChannel;
            wrapper.AsByte(() => tTempChannel.Address, b => tTempChannel.Address = b);
            wrapper.AsByte(() => tTempChannel.Code, b => tTempChannel.Code = b);
        }

        foreach (var gasChannel in GasChannels)
        {
            var tGasChannel = gasChannel;
            wrapper.AsByte(() => tGasChannel.Address, b => tGasChannel.Address = b);
            wrapper.AsByte(() => tGasChannel.RegulatorType, b => tGasChannel.RegulatorType = b);
        }

        // The index is copied into ti because the for-loop variable is a single shared variable.
        // Lambdas capturing i directly would see its final value, 4, and index past the end if
        // invoked after the loop.
        for (var i = 0; i < ValveTypes.Length; i++)
        {
            var ti = i;
            wrapper.AsByte(() => ValveTypes[ti], b => ValveTypes[ti] = b);
        }

        // Written as 1 or 0; on reading, only exactly 1 sets the flag, so a byte of 2 reads as
        // false.
        wrapper.AsByte(() => (byte)(PressureSensorPresent ? 1 : 0), b => PressureSensorPresent = b == 1);

        if (wrapper is ReaderWrapper) RaiseUpdated();
    }


    private byte _ampNumber;

    public byte AmpNumber
    {
        get { return _ampNumber; }
        set { SetProperty(ref _ampNumber, value, AmpNumberPropertyName); }
    }

    public string AmpNumberPropertyName = nameof(AmpNumber);

    private byte _tempChannelsNumber;

    public byte TempChannelsNumber
    {
        get { return _tempChannelsNumber; }
        set { SetProperty(ref _tempChannelsNumber, value, TempChannelsNumberPropertyName); }
    }

    public string TempChannelsNumberPropertyName = nameof(TempChannelsNumber);

    private byte _gasChannelsNumber;

    public byte GasChannelsNumber
    {
        get { return _gasChannelsNumber; }
        set { SetProperty(ref _gasChannelsNumber, value, GasChannelsNumberPropertyName); }
    }

    public string GasChannelsNumberPropertyName = nameof(GasChannelsNumber);

    private byte _tapsNumber;

    public byte TapsNumber
    {
        get { return _tapsNumber; }
        set { SetProperty(ref _tapsNumber, value, TapsNumberPropertyName); }
    }

    public string TapsNumberPropertyName = nameof(TapsNumber);

    private byte _valvesNumber;

    public byte ValvesNumber
    {
        get { return _valvesNumber; }
        set { SetProperty(ref _valvesNumber, value, ValvesNumberPropertyName); }
    }

    public string ValvesNumberPropertyName = nameof(ValvesNumber);

    private bool _pressureSensorPresent;

    public bool PressureSensorPresent
    {
        get { return _pressureSensorPresent; }
        set { SetProperty(ref _pressureSensorPresent, value, PressureSensorPresentPropertyName); }
    }

    public string PressureSensorPresentPropertyName = nameof(PressureSensorPresent);

    /// <summary>
    /// These arrays are readonly and filled at construction, so their sizes fix the packet layout;
    /// callers change entries in place.
    /// </summary>
    public readonly Amp[] Amps = new[]
    {
        new Amp(),
        new Amp(),
        new Amp(),
        new Amp(),
        new Amp(),
        new Amp(),
        new Amp(),
        new Amp()
    };

    public readonly TempChannel[] TempChannels = new[]
    {
        new TempChannel(),
        new TempChannel(),
        new TempChannel()
    };

    public readonly GasChannel[] GasChannels = new[]
    {
        new GasChannel(),
        new GasChannel(),
        new GasChannel(),
        new GasChannel()
    };

    public readonly byte[] ValveTypes = new byte[4];


    /// <summary>
    /// The entry classes are plain holders that raise no change notification, unlike the packet's
    /// own count properties.
    /// </summary>
    public class Amp
    {
        public byte Address { get; set; }
        public byte Code { get; set; }
        public byte Number { get; set; }
    }

    public class TempChannel
    {
        public byte Address { get; set; }
        public byte Code { get; set; }
    }

    public class GasChannel
    {
        public byte Address { get; set; }
        public byte RegulatorType { get; set; }
    }


    /// <summary>
    /// Public and virtual because explicit interface members cannot be overridden; it still
    /// satisfies IPacket&lt;byte&gt;.Id implicitly.
    /// </summary>
    public virtual byte Id => ID;
    byte IPacket<byte>.MaxLength => MaxLength;

    public event EventHandler? Updated;

    protected virtual void RaiseUpdated()
    {
        Updated?.Invoke(this, EventArgs.Empty);
    }
}
