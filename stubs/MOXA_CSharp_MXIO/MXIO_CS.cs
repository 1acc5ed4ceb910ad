// Stand-in for MOXA's MXIO .NET SDK (MOXA_CSharp_MXIO.MXIO_CS, the native ioLogik E1200 access
// library), which no registry serves. No ioLogik module can be reached here: a connect gives no
// handle and reports failure, and every call on a handle reports failure, so the analog
// transmitter runs with its modules shown as disconnected.
namespace MOXA_CSharp_MXIO
{
    public static class MXIO_CS
    {
        /// <summary>Result of a call that succeeded.</summary>
        public const int MXIO_OK = 0;

        /// <summary>Result of every call that needs a module: none is connected.</summary>
        public const int MXIO_NOT_CONNECTED = 2001;

        public static int MXEIO_Init() => MXIO_OK;

        public static int MXEIO_E1K_Connect(byte[] ip, int port, uint timeout, int[] handles, byte[] password)
        {
            handles[0] = 0;
            return MXIO_NOT_CONNECTED;
        }

        public static int MXEIO_Disconnect(int handle) => handle == 0 ? MXIO_NOT_CONNECTED : MXIO_OK;

        public static int E1K_DO_Writes(int handle, byte start, byte count, uint values) => MXIO_NOT_CONNECTED;
        public static int E1K_DO_SetPowerOnValues(int handle, byte start, byte count, uint values) => MXIO_NOT_CONNECTED;
        public static int E1K_DO_GetPowerOnValues(int handle, byte start, byte count, uint[] values) => MXIO_NOT_CONNECTED;
        public static int E1K_DO_Reads(int handle, byte start, byte count, uint[] values) => MXIO_NOT_CONNECTED;
        public static int E1K_DI_Reads(int handle, byte start, byte count, uint[] values) => MXIO_NOT_CONNECTED;
        public static int E1K_AO_GetRanges(int handle, byte start, byte count, ushort[] ranges) => MXIO_NOT_CONNECTED;
        public static int E1K_AI_GetRanges(int handle, byte start, byte count, ushort[] ranges) => MXIO_NOT_CONNECTED;
        public static int E1K_AO_SetRanges(int handle, byte start, byte count, ushort[] ranges) => MXIO_NOT_CONNECTED;
        public static int E1K_AO_GetChannelStatuses(int handle, byte start, byte count, ushort[] statuses) => MXIO_NOT_CONNECTED;
        public static int E1K_AI_GetChannelStatuses(int handle, byte start, byte count, ushort[] statuses) => MXIO_NOT_CONNECTED;
        public static int E1K_AO_SetChannelStatuses(int handle, byte start, byte count, ushort[] statuses) => MXIO_NOT_CONNECTED;
        public static int E1K_AI_SetChannelStatuses(int handle, byte start, byte count, ushort[] statuses) => MXIO_NOT_CONNECTED;
        public static int E1K_AO_WriteRaws(int handle, byte start, byte count, ushort[] values) => MXIO_NOT_CONNECTED;
        public static int E1K_AO_ReadRaws(int handle, byte start, byte count, ushort[] values) => MXIO_NOT_CONNECTED;
        public static int E1K_AI_Reads(int handle, byte start, byte count, double[] values) => MXIO_NOT_CONNECTED;
    }
}
