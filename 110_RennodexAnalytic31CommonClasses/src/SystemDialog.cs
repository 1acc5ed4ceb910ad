namespace Rennodex.Analytic31.CommonClasses
{
    /// <summary>What a file dialog is opened with; unset values keep the dialog's own.</summary>
    public class SystemDialogParam
    {
        public string DefaultExt { get; set; }
        public string Filter { get; set; }
        public string FileName { get; set; }
        public string InitialDirectory { get; set; }
        public bool Multiselect { get; set; }
    }

    /// <summary>How a file dialog was closed and the files chosen.</summary>
    public class SystemDialogResult
    {
        public SystemDialogResult(bool? result)
        {
            Result = result;
        }

        public bool? Result { get; private set; }
        public string FileName { get; set; }
        public string[] FileNames { get; set; }
    }
}
