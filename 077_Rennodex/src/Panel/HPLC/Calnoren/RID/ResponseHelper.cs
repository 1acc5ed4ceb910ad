/*
 * Extension methods that turn a raw device response into text, integers, scaled doubles or a small
 * structure. Each one decodes the bytes as ASCII and splits on single spaces. Where the input is
 * null or cannot be parsed, it returns a fallback (empty, 0, NaN or a partly filled structure) and
 * does not throw.
 */
using System;
using System.Linq;
using System.Text;

namespace Rennodex.Panel.HPLC.Calnoren.RID
{
    internal static class ResponseHelper
    {
        #region Methods
        public static string AsString(this byte[] response)
        {
            if(response != null)
                return Encoding.ASCII.GetString(response);

            return String.Empty;
        }

        public static string[] AsSplitString(this byte[] response)
        {
            // Splitting on a single space keeps empty entries, so a leading space or two adjacent
            // spaces give an empty element.
            return response.AsString().Split(' ');
        }

        public static double AsDouble(this byte[] response)
        {
            var responseStr = response.AsSplitString().FirstOrDefault();
            if(String.IsNullOrEmpty(responseStr))
                return Double.NaN;

            try
            {
                // Only the first token counts and it is scaled by 1/1000. For example, "1250 x"
                // gives 1.25, while "12.5" fails int.Parse and gives NaN.
                return int.Parse(responseStr) / 1000.0;
            }
            catch(Exception)
            {
                return Double.NaN;
            }
        }

        public static int AsInt(this byte[] response)
        {
            var responseStr = response.AsSplitString().FirstOrDefault();
            if(String.IsNullOrEmpty(responseStr))
                return 0;

            try
            {
                // A token that is not numeric or lies outside the Int32 range also returns 0, the
                // same as a real zero.
                return int.Parse(responseStr);
            }
            catch(Exception)
            {
                return 0;
            }
        }

        public static StructResponse AsStruct(this byte[] response)
        {
            var info = new StructResponse();
            try
            {
                var resStr = response.AsSplitString();
                if(resStr.Length < 1)
                    return info;

                // Polarity is 1 if '+' appears anywhere in the first token, otherwise 0. It is set
                // before any parsing, so it survives a failed Value1 parse.
                info.Polarity = (resStr[0] ?? string.Empty).IndexOf('+')<0 ? 0 : 1;

                // Example "+1500 -250 OK" gives Polarity 1, Value1 1.5, Value2 -0.25 and StrValue
                // "OK". Any field after the first failing parse is left unset.
                info.Value1 = int.Parse(resStr[0]) / 1000.0;

                if(resStr.Length < 2)
                    return info;

                info.Value2 = int.Parse(resStr[1]) / 1000.0;

                if(resStr.Length < 3)
                    return info;

                info.StrValue = resStr[2];

                return info;
            }
            catch
            {
                return info;
            }
        }
        #endregion
    }
}
