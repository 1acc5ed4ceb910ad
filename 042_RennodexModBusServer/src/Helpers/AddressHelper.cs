using Rennodex.ModBusServer.Model;

namespace Rennodex.ModBusServer.Helpers
{
    static class AddressHelper
    {
        /// <summary>
        /// True when the parameter overlaps the requested block. The first check treats address +
        /// quantity as exclusive, so a parameter that begins right after the block does not match.
        /// Example: address 10, quantity 2 does not match a parameter at 12.
        /// </summary>
        public static bool IsInRange(this ModBusParam param, ushort address, ushort quantity)
        {
            // начало ресурса 
            if (param.Address >= address && param.Address < address + quantity)
                return true;
            // конец ресурса
            if (address >= param.Address && !(address > param.Address + param.Length - 1))
                return true;
            // иначе
            return false;
        }
        /// <summary>
        /// Overlap of the half-open ranges [Address, Address + Length). Example: a parameter at 10
        /// with length 2 and one at 11 overlap, while one at 12 does not.
        /// </summary>
        public static bool IsCrossing(this ModBusParam param1, ModBusParam param2)
        {
            // начало ресурса
            if (param1.Address == param2.Address)
                return true;
            // начало param2
            if (param1.Address > param2.Address && param1.Address < param2.Address + param2.Length)
                return true;
            // начало param1
            if (param2.Address > param1.Address && param2.Address < param1.Address + param1.Length)
                return true;
            // иначе
            return false;
        }
    }
}
