namespace Rennodex.Chromatogram.FReport.Process.Properties
{
    /// <summary>
    /// Texts and icons of the report objects, read from the assembly's resources (Properties/Resources.resx; the
    /// texts and images are not in the repository, so a lookup gives null).
    /// </summary>
    public static class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("Rennodex.Chromatogram.FReport.Process.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        public static global::System.Drawing.Bitmap GraphIcon { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("GraphIcon"); } }
        public static string ChannelGraphic { get { return ResourceManager.GetString("ChannelGraphic"); } }
        public static global::System.Drawing.Bitmap ChromatogramGraphIcon { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("ChromatogramGraphIcon"); } }
        public static string ChromatogramGraphic { get { return ResourceManager.GetString("ChromatogramGraphic"); } }
        public static global::System.Drawing.Bitmap ShowImageIcon { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("ShowImageIcon"); } }
        public static string Image { get { return ResourceManager.GetString("Image"); } }
    }
}
