/*
 * Carries no fields: Serialize passes nothing to the wrapper, so the packet is told apart only by
 * its Id, 0x0B.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using Rennodex.Panel.Common.Helpers;

using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.SFD
{
    /// <summary>
    /// Declared without an access modifier, so it is internal like the other packets.
    /// </summary>
    class StartDiagnosticPacket : NotifyPropertyChanged, IPacket
    {
        public void Serialize(Wrapper wrapper)
        {

        }

        [IgnoreParameter]
        public byte Id
        {
            get
            {
                return 0x0B;
            }
        }
    }
}
