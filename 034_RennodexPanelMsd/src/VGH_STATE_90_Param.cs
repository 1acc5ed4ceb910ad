/*
 * Declares parameter 90, the device state word, as ten flags over one Data value, each reading and
 * writing it through lambdas bound to this object. Unlike the other parameters, the bits start at
 * B7 and run without gaps to B15, then skip to B31 for Device_Type. Bits B0 to B6 and B16 to B30
 * get no flag, so a flag's index in Flags no longer equals its bit number; for example, index 1 is
 * P1NormSpd at B8.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;
/// <summary>
/// Состояние устройства
/// </summary>
internal class VGH_STATE_90_Param : CanFlagsParam1B
{
    public VGH_STATE_90_Param()
    {
        Name = "VGH_STATE_90";
        Id = 90;
        Description = "Состояние устройства";
        TransferMode = TransferMode.Tx;
        // Several Description strings here contain embedded newlines, some of them trailing, so
        // any display of them spans more than one line.
        Flags.Add(device_state = new(() => Data, u => Data = u) { Name = "device_state", Description = "Этап работы вакуумной платы\nenum DEVICE_STATES\n{\n    POWER_ON, //power on state\n    PERIFERY_DETECT, //detect pefirery devices\n    FV_WAIT,    //waiting 500 mTorr\n    WORK, //normal work state\n    STANDBY,\n    POWER_OFF, //power off\n    PRE_ERROR, \n    ERROR,\n    PRE_BOOTLOADER, \n    BOOTLOADER, \n};", Bit = Bits.B7 });
        Flags.Add(P1NormSpd = new (() => Data, u => Data = u) { Name = "P1NormSpd", Description = "скорость ТМН1 больше 80%\n", Bit = Bits.B8 });
        Flags.Add(FvOk = new(() => Data, u => Data = u) { Name = "FvOk", Description = "Форвакуум (конвектрон1) меньше 500 мТорр", Bit = Bits.B9 });
        Flags.Add(RelayOn = new (() => Data, u => Data = u) { Name = "RelayOn", Description = "Показания глубокого вакуума ОК 1000uTorr\n", Bit = Bits.B10 });
        Flags.Add(VacOk = new (() => Data, u => Data = u) { Name = "VacOk", Description = "Ваккум в норме (комплексный показатель)", Bit = Bits.B11 });
        Flags.Add(IgOn = new (() => Data, u => Data = u) { Name = "IgOn", Description = "Измеритель глубокого вакуума включен", Bit = Bits.B12 });
        Flags.Add(VIClose = new (() => Data, u => Data = u) { Name = "VIClose", Description = "датчик закрытия шлюза", Bit = Bits.B13 });
        Flags.Add(P1StpByUser = new (() => Data, u => Data = u) { Name = "P1StpByUser", Description = "u0102:\nТМН остановлен пользователем", Bit = Bits.B14 });
        Flags.Add(VAC_RISE = new (() => Data, u => Data = u) { Name = "VAC_RISE", Description = "Резкий рост показаний вакуума", Bit = Bits.B15 });
        // Device_Type is the only flag above B15, placed alone at B31, so setting or clearing it
        // through its setter changes only that top bit of Data and leaves B16 to B30 untouched.
        Flags.Add(Device_Type = new (() => Data, u => Data = u) { Name = "Device_Type", Description = "", Bit = Bits.B31 });
    }

    public CanFlag1B device_state { get; }
    public CanFlag1B P1NormSpd { get; }
    public CanFlag1B FvOk { get; }
    public CanFlag1B RelayOn { get; }
    public CanFlag1B VacOk { get; }
    public CanFlag1B IgOn { get; }
    public CanFlag1B VIClose { get; }
    public CanFlag1B P1StpByUser { get; }
    public CanFlag1B VAC_RISE { get; }
    public CanFlag1B Device_Type { get; }
}
