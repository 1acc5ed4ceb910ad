/*
 * Turns a byte into text by converting it to Reg and calling ToString.
 */
namespace Rennodex.Panel.Periphery.ASHeadSpace
{
    public static class ExtenstionMethod
    {
        public static string ToReg(this byte value)
        {
            return ((Reg)value).ToString();
        }
     
     
    }
}
