/*
 * Baud rates whose values are the rates themselves, so (int)Baud9600 is 9600. BaudNone is 0 and
 * the default.
 */
namespace Rennodex.Panel.Common
{
    public enum SerialPortBaudRate // !!!!! Don't change! !!!!!
    {
        Baud256000 = 256000,
        Baud128000 = 128000,
        Baud115200 = 115200,
        Baud57600 = 57600,
        Baud56000 = 56000,
        Baud38400 = 38400,
        Baud19200 = 19200,
        Baud14400 = 14400,
        Baud9600 = 9600,
        Baud4800 = 4800,
        BaudNone = 0
    }
}
