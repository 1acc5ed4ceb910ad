// Strongly typed access to the plugin's texts (Properties/Resources.resx).
namespace Rennodex.Periphery.Autostart.Properties {
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Rennodex.Periphery.Autostart.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analysis start.
        /// </summary>
        internal static string AnalysisStart {
            get {
                return ResourceManager.GetString("AnalysisStart", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Inject the sample.
        /// </summary>
        internal static string Device_Execute_Введите_пробу {
            get {
                return ResourceManager.GetString("Device_Execute_Введите_пробу", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Start.
        /// </summary>
        internal static string Device_Execute_Старт {
            get {
                return ResourceManager.GetString("Device_Execute_Старт", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Autostart.
        /// </summary>
        internal static string Plugin_Name {
            get {
                return ResourceManager.GetString("Plugin_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Waiting for start.
        /// </summary>
        internal static string StartWaiting {
            get {
                return ResourceManager.GetString("StartWaiting", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Autostart.
        /// </summary>
        internal static string VialInfo_Autostart {
            get {
                return ResourceManager.GetString("VialInfo_Autostart", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Manual injection.
        /// </summary>
        internal static string VialInfo_StartWaiting {
            get {
                return ResourceManager.GetString("VialInfo_StartWaiting", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Autostart.
        /// </summary>
        internal static string WorkMode_Autostart {
            get {
                return ResourceManager.GetString("WorkMode_Autostart", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Start waiting.
        /// </summary>
        internal static string WorkMode_StartWaiting {
            get {
                return ResourceManager.GetString("WorkMode_StartWaiting", resourceCulture);
            }
        }
    }
}
