namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// Progress for code that has no reference to the program: values go to the viewer the
    /// program registers. Before that, they go nowhere.
    /// </summary>
    public static class ProgressHelper
    {
        private static IProgressViewer _viewer;

        public static void RegisterProgressViewer(IProgressViewer viewer)
        {
            _viewer = viewer;
        }

        public static double Percents
        {
            get { return _viewer?.Percents ?? 0; }
            set { if (_viewer != null) _viewer.Percents = value; }
        }
    }
}
