using Rennodex.Panel.MSD;

namespace Rennodex.Panel.MsdOld
{
    /// <summary>
    /// The method packet this plugin keeps and exchanges with the page (034's layout).
    /// </summary>
    public class MSDMethodPacket : MethodPacket
    {
    }
}
