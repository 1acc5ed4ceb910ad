// Stands for the signature check of the natural-gas calculation DLLs (the maker's signing tool is
// not available). It checks what can be checked here: the named DLL lies in the directory of the
// running program and is an assembly of that name. No signature is made or accepted otherwise.
using System;
using System.IO;
using System.Reflection;

namespace Rennodex.NaturalGas.IO
{
    public static class SignOperations
    {
        public static bool CheckOneDll(string dllName, out string message)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dllName);
            if (!File.Exists(path))
            {
                message = string.Format("Файл {0} не найден.", dllName);
                return false;
            }
            try
            {
                AssemblyName name = AssemblyName.GetAssemblyName(path);
                if (!string.Equals(name.Name, Path.GetFileNameWithoutExtension(dllName), StringComparison.OrdinalIgnoreCase))
                {
                    message = string.Format("Файл {0} содержит другую сборку ({1}).", dllName, name.Name);
                    return false;
                }
            }
            catch (BadImageFormatException)
            {
                message = string.Format("Файл {0} не является сборкой .NET.", dllName);
                return false;
            }
            message = string.Empty;
            return true;
        }
    }
}
