namespace Rennodex.VirtualChromatograph.Rennodex.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Rennodex.VirtualChromatograph.Rennodex.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Rennodex-Crystal.
        /// </summary>
        public static string AnalyticPump_Name {
            get {
                return ResourceManager.GetString("AnalyticPump_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Автоматический жидкостный пробоотборник.
        /// </summary>
        public static string AutoLiquidSampler
        {
            get => ResourceManager.GetString("AutoLiquidSampler", resourceCulture);
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Кондуктометрический детектор.
        /// </summary>
        public static string ConductometricDetector_DeviceName
        {
            get => ResourceManager.GetString("ConductometricDetector_DeviceName", resourceCulture);
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Кондуктометрический детектор (котрольный).
        /// </summary>
        public static string ConductometricDetectorTwice_DeviceName
        {
            get => ResourceManager.GetString("ConductometricDetectorTwice_DeviceName", resourceCulture);
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Rennodex-Crystal.
        /// </summary>
        public static string DevicePlugin_Oven_Name => ResourceManager.GetString("DevicePlugin_Oven_Name", resourceCulture);

        /// <summary>
        ///   Ищет локализованную строку, похожую на Генератор элюентов.
        /// </summary>
        public static string EluentGenerator_Name {
            get {
                return ResourceManager.GetString("EluentGenerator_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на 2-х плунжерный насос.
        /// </summary>
        public static string MultiplePumpDevicePlugin_Name
        {
            get => ResourceManager.GetString("MultiplePumpDevicePlugin_Name", resourceCulture);
        }
    }
}
