/*
 * Channel sample format codes: Double is 0 and the default value, Single is 1.
 */
namespace Rennodex.Panel.Common
{
    public enum ChannelDataFormat // !!!!! Don't change! !!!!!
    {
        Double = 0,
        Single = 1
    }
}
