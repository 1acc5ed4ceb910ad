namespace Rennodex.Panel.Common
{
    /// <summary>
    /// всегда записываемые параметры
    /// </summary>
    public interface IAllwaysWritableParam
    {
        /// <summary>
        /// если параметр имеет выставленную частоту, то после записи пойдет чтение времени
        /// которое будет проапдейчивать связанный с этим параметром график
        /// </summary>
        double Frequency { get; }
    }


 
}
