namespace Rennodex.A4MSD.Model.Properties {
    /// <summary>
    ///   Класс ресурсов со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически при помощи StronglyTypedResourceBuilder
    // класс через такие средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager retVal = new global::System.Resources.ResourceManager("Rennodex.A4MSD.Model.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = retVal;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сканирование SIM для соединения {0} начинается в {1:F3} и имеет длину {2:F3}, а должна быть {3:F3}.
        /// </summary>
        internal static string MSDSettingsHelper_CheckChinaScanLength {
            get {
                return ResourceManager.GetString("MSDSettingsHelper_CheckChinaScanLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Время последнего сегмента {0} больше чем время анализа хроматографа {1}.
        /// </summary>
        internal static string MSDSettingsHelper_CheckMethodLength_Время_последнего_сегмента__0__больше_чем_время_анализа_хроматографа__1_ {
            get {
                return ResourceManager.GetString("MSDSettingsHelper_CheckMethodLength_Время_последнего_сегмента__0__больше_чем_время_анализа_" +
                        "хроматографа__1_", resourceCulture);
            }
        }
    }
}
