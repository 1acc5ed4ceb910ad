using System.ComponentModel;
using System.Text;

namespace Rennodex.Panel.Periphery.ASHeadSpace
{
    /// <summary>
    /// Collects generated command source line by line. Not thread-safe, since all calls share one
    /// StringBuilder.
    /// </summary>
    [Localizable(false)]
    public class StringBuilderEx
    {
        private readonly StringBuilder _sb = new StringBuilder();

        /// <summary>
        ///     Simple wrapper that appends string to inner StringBuilder
        /// </summary>
        /// <param name="value">A purpose string part</param>
        public void Append(string value)
        {
            _sb.Append(value);
        }
        
        /// <summary>
        ///     Appends line and adds ; in the end
        /// </summary>
        /// <param name="value">A line string part</param>
        public void AppendLine(string value)
        {
            // The semicolon is added before the line break, so "x" becomes "x;" plus the newline.
            // A null value still yields ";".
            _sb.AppendLine(value + @";");
        }

        /// <summary>
        ///     Appends line without adding ;
        /// </summary>
        /// <param name="value">A line string part</param>
        public void AppendLineNoEnd(string value)
        {
            // Use for lines that must not end a statement, such as block braces.
            _sb.AppendLine(value);
        }

        public override string ToString()
        {
            return _sb.ToString();
        }
    }
}
