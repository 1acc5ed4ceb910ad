namespace Rennodex.Chromatogram.FormulaCalculator.Process.UI.Properties
{
    /// <summary>Texts of the formula calculator editor, read from the assembly's resources (Properties/Resources.resx).</summary>
    public static class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("Rennodex.Chromatogram.FormulaCalculator.Process.UI.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        /// <summary>Caption of a formula in the list: "Формула {0}".</summary>
        public static string KeyConverter_Convert_Формула__0_ { get { return ResourceManager.GetString("KeyConverter_Convert_Формула__0_"); } }
    }
}
