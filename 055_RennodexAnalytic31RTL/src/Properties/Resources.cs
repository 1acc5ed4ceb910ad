namespace Rennodex.Analytic31.RTL.Properties
{
    /// <summary>
    /// Texts of the RTL extension, read from the assembly's resources (Properties/Resources.resx; the texts
    /// themselves are not in the repository, so a lookup gives null).
    /// </summary>
    public static class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("Rennodex.Analytic31.RTL.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        public static string RtlExtensionName { get { return ResourceManager.GetString("RtlExtensionName"); } }
        public static string ExtensionIcon { get { return ResourceManager.GetString("ExtensionIcon"); } }
    }
}
