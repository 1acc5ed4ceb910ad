/*
 * Loads an SVG resource as UTF-8 text and renames the classes cls-1 to cls-5 to fresh GUID-based
 * names, so each call gives distinct names. A resource that is not a byte array gives null.
 */
using System.Resources;
using System.Text;

namespace Rennodex.Panel.Common.Helpers;

public static class SvgHelper
{
    public static string GetSvg(this ResourceManager manager, string id)
    {
        if (manager.GetObject(id) is not byte[] data)
            return null;

        var svg = Encoding.UTF8.GetString(data);
        for (var i = 0; i < 5; i++)
            svg = svg.Replace($"cls-{i + 1}", $"c{Guid.NewGuid():N}");
        return svg;
    }
}
