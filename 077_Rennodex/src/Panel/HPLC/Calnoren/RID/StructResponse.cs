/*
 * Holds one parsed response; both numeric values start as NaN rather than zero, marking them as
 * not yet set.
 */
namespace Rennodex.Panel.HPLC.Calnoren.RID
{
    internal class StructResponse
    {
        public StructResponse() => Value1 = Value2 = double.NaN;

        public int Polarity { get; set; }
        public double Value1 { get; set; }
        public double Value2 { get; set; }
        public string StrValue { get; set; }
    }
}
