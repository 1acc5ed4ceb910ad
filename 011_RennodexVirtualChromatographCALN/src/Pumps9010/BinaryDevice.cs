/*
 * Binary pump variant of the base Device that overrides only its fixed identifier and its
 * resource-based display name.
 */
namespace Rennodex.VirtualChromatograph.CALNOREN.Pumps9010
{
    internal class BinaryDevice : Device
    {
        public new const string ID = "CALNORENPump_Binary";
        public override string Id { get { return ID; } }
        public override string Name { get { return Properties.Resources.BinaryPump_Device_Name; } }
    }
}
