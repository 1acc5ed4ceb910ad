using Analytic4.Model.CodeGenerator;

namespace Analytic4.Model
{
    /// <summary>
    /// Информация об устройстве сбора данных по массам для последующего получения масс-спектров.
    /// </summary>
    public class A41MSChannelsBuildInfo
    {
        /// <summary>
        /// Массив информации об устройствах сбора данных по массам
        /// </summary>
        public A41MSChannelBuildInfo[] buildInfos
        {
            get;
            set;
        }

        public A4Extra extra {
            get;
            set;
        }
    }

    /// <summary>
    /// Параметры массива масс-спектров.
    /// </summary>
    public class ScanV41Info
    {
        /// <summary>
        /// Начальный диапазон масс
        /// </summary>
        public double startMass { get; set; }

        /// <summary>
        /// Конечный диапазон масс
        /// </summary>
        public double endMass { get; set; }

        /// <summary>
        /// Энергия ионизации (в электронВольтах)
        /// </summary>
        public double? energy
        {
            get;
            set;
        }

        /// <summary>
        /// Масса прекурсора фрагментации (положительное значение)
        /// </summary>
        public double? preMass1
        {
            get;
            set;
        }

        /// <summary>
        /// Масса фрагмента (положительное значение)
        /// </summary>
        public double? preMass2
        {
            get;
            set;
        }

        /// <summary>
        /// Sim
        /// </summary>
        public bool? isSim
        {
            get; set;
        }

        public bool? isSec
        {
            get; set;
        }

        /// <summary>
        /// Полярность
        /// </summary>
        public int polarity { get; set;  }

        public string settings
        { get; set; }
    }


    /// <summary>
    /// Информация об устройстве сбора данных по массам для последующего получения масс-спектров.
    /// </summary>
    public class A41MSChannelBuildInfo : ScanV41Info
    {
        /// <summary>
        /// В общем случая имя проекта где должн быть реализован способ сбора данных по массам.
        /// Варианты А41.MS.sim, A41.MS.vxc, A41.MS.file
        /// </summary>
        public string id
        {
            get;
            set;
        }

        /// <summary>
        /// The attribute marks the property for the code generator, which uses the Msd41SourceType
        /// script type instead of a plain string.
        /// </summary>
        [ScriptTypeAttr(ScriptTypes.Msd41SourceType)]
        public string sourceType
        {
            get; 
            set;
        }

        /// <summary>
        /// Диапазоны ловушек
        /// </summary>
        public A4MSRange[] mainRanges
        {
            get;
            set;
        }

        /// <summary>
        /// Дополнительные диапазоны 
        /// </summary>
        public A4MSRange[] additionRanges
        {
            get;
            set;
        }

        /// <summary>
        /// Операция выполняемая над массивами ионов среза, задаваемых в элементах установки (range.mass). 0 - none, 1 - sum, 2 - multi
        /// </summary>
        public int rangeOperation
        {
            get;
            set;
        }

        /// <summary>
        /// Список номеров скан-массивов
        /// </summary>
        public string segmentsScans
        {
            // Scan numbers are kept as one string; useSegmentsScans decides whether this list is
            // applied.
            get;
            set;
        }

        /// <summary>
        /// A list may be stored in segmentsScans while this is false; the flag, not the presence of
        /// text, switches it on.
        /// </summary>
        public bool useSegmentsScans
        {
            get;
            set;
        }

        /// <summary>
        /// Результирующий скан имеет максимальные значения в ячейках (схожие диаграммы)
        /// </summary>
        public bool maxSpectr
        {
            get;
            set;
        }

        /// <summary>
        /// Начальный момент времени
        /// </summary>
        public double minTime
        {
            // minTime and maxTime bound the time window; nothing here enforces that minTime is not
            // greater than maxTime.
            get;
            set;
        }

        /// <summary>
        /// Конечный момент времени
        /// </summary>
        public double maxTime
        {
            get;
            set;
        }

        /// <summary>
        /// Внутренние параметры
        /// </summary>
        public MSDPanelComponent component
        {
            // Unlike the rest of the channel, this holds a panel component object, not plain
            // values.
            get;
            set;
        }

        public int massNum
        { get; set; }

        public bool isIntegrable
        { get; set; }

        public bool isPermanent
        {
            get; set;
        }

        /// <summary>
        /// Дополнительные параметры в формате
        /// ms0_paramX=xxx;ms0_paramY=bbb;...
        /// Заменяет поля start_frag_mass, multi_loader_mode и start_isolation_window
        /// </summary>
        public string adds
        { get; set; }
    }

    /// <summary>
    /// arX and arY are separate arrays; nothing in this type keeps their lengths equal, so readers
    /// should check both.
    /// </summary>
    public class A4ScanV41
    {
        public int number
        {
            get; set;
        }

        public int numSegment
        {
            get; set;
        }

        public int numScanInGroup
        {
            get; set;
        }

        public double beginTime
        {
            get; set;
        }

        public double[] arY
        {
            get; set;
        }

        public double[] arX
        {
            get; set;
        }
    }

    /// <summary>
    /// Per-scan additions repeat the ScanV41Info parameters so each scan group can carry its own
    /// range, energy and polarity.
    /// </summary>
    public class A4ScanV41Adds : ScanV41Info
    {
        public int numSegment
        {
            get; set;
        }

        public int numScanInGroup {
            get; set;
        }

        /// <summary>
        /// компонент
        /// </summary>
        public string[] components { 
            get; set; 
        }
    }

    public class A4MSDataV41 
    {
        public string[] sources
        { 
            get;
            set;
        }

        public bool isProfile
        {
            get; set;
        }

        public bool isQ3 
        { 
            get;
            set;
        }

        public bool isTSim 
        {
            get; 
            set;
        }

        /// <summary>
        /// Scan additions are listed separately from the scans and are matched through numSegment
        /// and numScanInGroup.
        /// </summary>
        public A4ScanV41Adds[] scanAdds
        {
            get; set;
        }
    }
}
