using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2
{
    /// <summary>
    /// Packet that can be left out: while Ignore is set the instrument does not send it.
    /// </summary>
    public interface IIgnorablePacket<T> : IPacket<T>
    {
        bool Ignore { get; set; }
    }
}
