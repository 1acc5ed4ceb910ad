/*
 * Declares an internal class that has no members.
 */
namespace Rennodex.Panel.MSD.Helpers
{
    class ErrorParamsProcessor
    {
    }
}
