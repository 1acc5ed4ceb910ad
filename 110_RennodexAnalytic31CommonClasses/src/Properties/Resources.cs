/*
 * Gives the texts of the common classes by key. A ResourceManager over the assembly's embedded
 * resources is created on first use and then kept. Each text property asks it for the key spelled
 * the same as the property's own name.
 */
namespace Rennodex.Analytic31.CommonClasses.Properties
{
    /// <summary>
    /// Texts of the common classes, read from the assembly's resources (Properties/Resources.resx; the texts
    /// themselves are not in the repository, so a lookup gives null).
    /// </summary>
    public static class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // GetString without a culture argument uses the calling thread's CurrentUICulture,
                // so the thread's chosen language decides which text comes back.
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("Rennodex.Analytic31.CommonClasses.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        public static string GuiUtils_Program_Аналитик_31 { get { return ResourceManager.GetString("GuiUtils_Program_Аналитик_31"); } }
        public static string SpectrResultInfo_GetText_Пик__0_ { get { return ResourceManager.GetString("SpectrResultInfo_GetText_Пик__0_"); } }
        public static string SpectrResultInfo_GetText__Вычтен_0_шум__0_ { get { return ResourceManager.GetString("SpectrResultInfo_GetText__Вычтен_0_шум__0_"); } }
        public static string SpectrInfo_GetText_мин { get { return ResourceManager.GetString("SpectrInfo_GetText_мин"); } }
        public static string SpectrInfo_GetText_скан { get { return ResourceManager.GetString("SpectrInfo_GetText_скан"); } }
    }
}
