/*
 * Holds a composite format string and its string arguments; ToString fills the placeholders with
 * string.Format only when both are set, and otherwise returns an empty string.
 */
namespace Rennodex.Panel.Common.Primitives.Helpers
{
    public class LocalizableString
    {
        public LocalizableString()
        {
        }

        public LocalizableString(string str, string[] @params)
        {
            Str = str;
            Params = @params;
        }

        public string Str { get; set; }

        public string[] Params { get; set; }

        public override string ToString()
        {
            if (Str != null && Params != null)
               return string.Format(Str, Params);
            return string.Empty;
        }
    }

}
