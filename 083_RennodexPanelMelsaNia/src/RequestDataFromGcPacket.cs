/*
 * Holds a request word and two data words, each a 32-bit value, written or read in the order
 * Request, D1, D2, with Updated raised only after a read.
 */
using Rennodex.Panel.MelsaNia.Helpers;

namespace Rennodex.Panel.MelsaNia;

internal class RequestDataFromGcPacket : PacketBase
{
    protected override byte M => 0x72;

    protected override byte P => 0x00;

    protected override byte C => 0x84;

    public override void Serialize(Wrapper wrapper)
    {
        wrapper.AsUInt32(() => Request,
                         u => Request = u);

        wrapper.AsUInt32(() => D1,
                         u => D1 = u);

        wrapper.AsUInt32(() => D2,
                         u => D2 = u);


        if (wrapper is ReaderWrapper)
            RaiseUpdated();
    }

    public uint Request
    {
        get => _request;
        set => SetProperty(ref _request, value, RequestPropertyName);
    }

    public uint D1
    {
        get => _d1;
        set => SetProperty(ref _d1, value, D1PropertyName);
    }

    public uint D2
    {
        get => _d2;
        set => SetProperty(ref _d2, value, D2PropertyName);
    }


    private uint _request;

    private uint _d1;

    private uint _d2;

    /// <summary>
    /// Field initializers run before any constructor, so these names are set before any setter uses
    /// them even though they are declared last.
    /// </summary>
    public string RequestPropertyName = nameof(Request);

    public string D1PropertyName = nameof(D1);

    public string D2PropertyName = nameof(D2);
}
