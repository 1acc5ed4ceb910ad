using System.Linq;
using Rennodex.ModBus;

namespace Rennodex.ModBusWcfServer.Helpers
{
    internal static class ModBusHelper
    {
        #region [Public Methods]

        /// <summary>
        /// A null target is created here; an existing target is overwritten field by field. The
        /// data bytes are copied into a new array; a read request has none, and gives null.
        /// </summary>
        public static void ToWcfEventArgs(this ModBusReadWriteEventArgs source, ref ModBusWcfEventArgs target)
        {
            if (target == null)
            {
                target = new ModBusWcfEventArgs();
            }
            target.Address = source.Address;
            target.Quantity = source.Quantity;
            target.Data = source.DataBytes?.ToArray();
            target.Error = source.ModBusException;
        }

        /// <summary>
        /// When target is null it is built from source and then the same fields are assigned again,
        /// so both paths end with identical values.
        /// </summary>
        public static void ToModBusReadWriteEventArgs(this ModBusWcfEventArgs source, ref ModBusReadWriteEventArgs target)
        {
            if (target == null)
            {
                target = new ModBusReadWriteEventArgs(source.Error, source.Address, source.Quantity, source.Data);
            }
            target.Address = source.Address;
            target.Quantity = source.Quantity;
            // Throws if source.Data is null, so a callback client must return a non-null Data
            // array.
            target.DataBytes = source.Data.ToArray();
            target.ModBusException = source.Error;
        }
        #endregion
    }
}
