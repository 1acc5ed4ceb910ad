using System.Linq;

namespace Rennodex.Panel.MsdOld
{
    /// <summary>
    /// Param ids made of property paths: the characters a param id can't hold (path dots, brackets, spaces) are
    /// dropped, e.g. "Vacuum.PsP12VRb" gives "VacuumPsP12VRb".
    /// </summary>
    internal static class ParamNameCorrector
    {
        public static string CorrectName(string name)
        {
            return name == null ? null : new string(name.Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
        }
    }
}
