/*
 * Provides string extensions. LimitLength cuts a string to at most maxLength characters, and
 * SanitizeDirectoryName replaces every invalid path or file-name character with an underscore.
 * Both return null or empty input unchanged.
 */
using System.Text;

namespace Rennodex.Panel.Common.Helpers;

public static class StringExtension
{
    /// <summary>
    /// The contents depend on the platform; on Windows, "a:b" is sanitized to "a_b".
    /// </summary>
    private static readonly char[] InvalidChars = Path.GetInvalidPathChars().Concat(Path.GetInvalidFileNameChars()).ToArray();

    public static string LimitLength(this string str, int maxLength)
    {
        if (string.IsNullOrEmpty(str) || str.Length <= maxLength)
        {
            return str;
        }

        // For example, "abcdef" with a limit of 3 gives "abc". A negative maxLength reaches
        // Substring and throws ArgumentOutOfRangeException.
        return str.Substring(0, maxLength);
    }

    public static string SanitizeDirectoryName(this string directoryName)
    {
        if (string.IsNullOrEmpty(directoryName))
        {
            return directoryName;
        }

        var sb = new StringBuilder();
        foreach (var ch in directoryName)
        {
            if (InvalidChars.Contains(ch))
            {
                sb.Append('_');
                continue;
            }
            sb.Append(ch);
        }

        return sb.ToString();
    }
}
