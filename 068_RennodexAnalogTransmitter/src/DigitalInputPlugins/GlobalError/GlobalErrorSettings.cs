/*
 * Stores a bit selection and a channel number, starting at B01 and 0, and reports edits through
 * its property-change base class.
 */
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.AnalogTransmitter.DigitalInputPlugins.GlobalError;

public class GlobalErrorSettings : DataProvider.Helpers.NotifyPropertyChanged
{
    public Bits Bit
    {
        get => _bit;
        set => SetProperty(ref _bit, value, BitPropertyName);
    }

    public int Channel
    {
        get => _channel;
        set => SetProperty(ref _channel, value, ChannelPropertyName);
    }

    public const string BitPropertyName = "Bit";
    public const string ChannelPropertyName = "Channel";

    private int _channel;
    private Bits _bit = Bits.B01;
}
