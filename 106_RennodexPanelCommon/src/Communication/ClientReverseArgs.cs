using System;

namespace Rennodex.Panel.Common.Communication
{
    /// <summary>
    /// A frame from a local client of FramedProxy, handed to its clientReverse check.
    /// </summary>
    public class ClientReverseArgs
    {
        public ReadOnlyMemory<byte> Data { get; set; }

        public ClientStream ClientStream { get; set; }
    }
}
