// Stands for the signature check of the natural-gas calculation DLLs (the maker's signing tool is
// not available). No signature can be verified here, so every check refuses.
namespace Rennodex.NaturalGas.IO
{
    public static class SignOperations
    {
        public static bool CheckOneDll(string dllName, out string message)
        {
            message = string.Format("Подпись файла {0} не подтверждена.", dllName);
            return false;
        }
    }
}
