/*
 * Declares an empty internal class with no fields, members or behavior.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Oven9030
{
    class Composites
    {
    }
}
