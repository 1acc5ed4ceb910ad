/*
 * The area and height strings, listed in this order by GetValues for ScriptTypes.ResponseType.
 */
namespace Analytic4.Model.CodeGenerator
{
    public static class ResponseType
    {
        public const string area = "area";
        public const string height = "height";
    }
}
