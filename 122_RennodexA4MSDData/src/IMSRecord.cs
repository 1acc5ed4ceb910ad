using System.IO;

namespace Rennodex.A4MSD.Data {
    /// <summary>
    /// Интерфейс для данных находщихся в оперативной памяти.
    /// </summary>
    /// <remarks>
    /// Обеспечивает запись прямо в поток без создания промежуточных
    /// объектов которые могут занимать много памяти и записку которых
    /// необходимо вести при штатном завершении проекта и удалять при
    /// завершении вызванном ошибкой.
    /// </remarks>
    public interface IMSRecord {
        /// <summary>
        /// Number of scans appended so far.
        /// </summary>
        int Count { get; }
        bool IsCentroid { get; }
        uint EstimatedDataLength { get; }

        /// <summary>
        /// начало записи массива данных
        /// </summary>
        /// <param name="stream">поток для записи данных</param>
        void BeginSave(Stream stream);

        /// <summary>
        /// добавляет центроидный скан в массив
        /// </summary>
        /// <param name="time">момент времени регистрации скана</param>
        /// <param name="numSegment">Номер сегмента в котором регистрировался скан</param>
        /// <param name="numScanInGroup">Порядковый номер скана в группе сканов. Группа это скан выполненый
        /// в различных режимах от SCAN с разным количествоv проходов до SIM. Номер SCAN = 0.</param>
        /// <param name="values"></param>
        /// <param name="masses"></param>
        void AppendCentroidScan(float time, ushort numSegment, ushort numScanInGroup, float[] values, float[] masses);

        /// <summary>
        /// добавляет профильный скан в массив
        /// </summary>
        /// <param name="time"></param>
        /// <param name="samplesPerMass">количество точек между массами в скане</param>
        /// <param name="startMass">масса, соответствующая первому значению в наборе</param>
        /// <param name="numSegment">Номер сегмента в котором регистрировался скан</param>
        /// <param name="numScanInGroup">Порядковый номер скана в группе сканов. Группа это скан выполненый
        /// в различных режимах от SCAN с разным количествоv проходов до SIM. Номер SCAN = 0.</param>
        /// <param name="values"></param>
        void AppendProfileScan(float time, float samplesPerMass, float startMass, ushort numSegment, ushort numScanInGroup, float[] values);

        /// <summary>
        /// конец записи массива данных
        /// </summary>
        void FinishSave();
    }
}
