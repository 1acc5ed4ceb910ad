namespace Rennodex.Analytic31.CommonClasses
{
    // Contracts of the data system's view controls that the interfaces here build on; their members are not
    // used by any code in the repository.

    /// <summary>A view control of the main window.</summary>
    public interface IAnalytic31ViewControl
    {
    }

    /// <summary>A control that shows markers.</summary>
    public interface IMarkerBase
    {
    }

    /// <summary>A control whose markers can be edited.</summary>
    public interface IMarker
    {
    }

    /// <summary>A control that redraws when a record changes.</summary>
    public interface IAnalyticRecordRedrawControl
    {
    }

    /// <summary>A chromatogram shown in the project viewer.</summary>
    public interface IChromatogramInfo
    {
    }

    /// <summary>Columns and grouping of the project viewer.</summary>
    public class ProjectViewerTemplate
    {
    }

    /// <summary>A mass spectrum shown by the spectrum control.</summary>
    public class SpectrResult
    {
    }

    /// <summary>A window or control that keeps its state in a UniversalStorage under a prefix.</summary>
    public interface IRegisterable
    {
        void Register(UniversalStorage storage, string prefix);
    }

    /// <summary>How the main window shows a chromatogram; the view control steps through them in this order.</summary>
    public enum ViewType
    {
        Normal,
        Short,
        Small
    }

    /// <summary>A view of the main window that the view controls switch.</summary>
    public interface IAnalytic31View
    {
        ViewType ViewType { get; set; }
    }

    /// <summary>The program's storages.</summary>
    public static class Storage
    {
        private static readonly UniversalStorage _universalStorage = new UniversalStorage();

        /// <summary>Settings of the program.</summary>
        public static UniversalStorage UniversalStorage
        {
            get { return _universalStorage; }
        }
    }

    /// <summary>Prefixes of the storage keys.</summary>
    public static class Prefixs
    {
        public const string Extension = "Extension";
    }
}
