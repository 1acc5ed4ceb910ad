using Rennodex.GlobalError.Storage;

namespace Rennodex.Panel3.Model;

/// <summary>
/// Все <see cref="GlobalError.Storage.GlobalErrorBits"/> регистра глобальных ошибок.
/// </summary>
public class GlobalErrorBusProxy
{
    /// <summary>
    /// Signed, while the three register words are uint. With uint, bit 31 alone reads 2147483648
    /// instead of a negative number.
    /// </summary>
    public int Channel { get; set; }

    public uint Panel { get; set; }

    public uint Analytic { get; set; }

    public uint AnalogTransmitter { get; set; }

    /// <summary>
    /// No initializer: Bits is null until assigned, so readers must handle null as well as empty.
    /// </summary>
    public GlobalErrorBitProxy[] Bits { get; set; }
}

/// <summary>
/// One register bit with its reference text. Look it up by Owner and Bit together.
/// </summary>
public class GlobalErrorBitProxy
{
    /// <summary>
    /// К какому регистру или блоку анализатора относится.
    /// </summary>
    public GlobalErrorOwner Owner { get; set; }

    /// <summary>
    /// Разряд в регистре. Уникален только вместе с <see cref="Owner"/>.
    /// </summary>
    public int Bit { get; set; }

    /// <summary>
    /// Справочник ошибок «Анализаторы ХЭ и ЖК» - см. globalerrors.xml.
    /// </summary>
    public string Id { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// Развёрнутое описание из того же справочника.
    /// </summary>
    public string Detail { get; set; }

    /// <summary>
    /// Номер канала хроматографа, за который отвечает разряд; 0 - общая ошибка МС.
    /// </summary>
    public int ChannelNumber { get; set; }

    /// <summary>
    /// Действительно ли разряд взведён.
    /// </summary>
    public bool IsActive { get; set; }
}
