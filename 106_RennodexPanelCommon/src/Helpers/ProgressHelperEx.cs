namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// Titled progress for code that has no reference to the program: values go to the viewer the
    /// program registers. Before that, they go nowhere.
    /// </summary>
    public static class ProgressHelperEx
    {
        private static IProgressViewerEx _viewer;

        public static void RegisterProgressViewer(IProgressViewerEx viewer)
        {
            _viewer = viewer;
        }

        public static string Title
        {
            get { return _viewer?.TitleEx; }
            set { if (_viewer != null) _viewer.TitleEx = value; }
        }

        public static double Percents
        {
            get { return _viewer?.PercentsEx ?? 0; }
            set { if (_viewer != null) _viewer.PercentsEx = value; }
        }
    }
}
