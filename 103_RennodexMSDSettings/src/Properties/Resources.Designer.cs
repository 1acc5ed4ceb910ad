namespace Rennodex.MSD.Settings.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen,
    // передав параметр /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Rennodex.MSD.Settings.Properties.Resources", typeof(Resources).Assembly);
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
        ///   Ищет локализованную строку, похожую на Fla.
        /// </summary>
        public static string CalibrationGas_BigFlow {
            get {
                return ResourceManager.GetString("CalibrationGas_BigFlow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не иcпользовать.
        /// </summary>
        public static string CalibrationGas_Ignore {
            get {
                return ResourceManager.GetString("CalibrationGas_Ignore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отключен.
        /// </summary>
        public static string CalibrationGas_Off {
            get {
                return ResourceManager.GetString("CalibrationGas_Off", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Flb.
        /// </summary>
        public static string CalibrationGas_SmallFlow {
            get {
                return ResourceManager.GetString("CalibrationGas_SmallFlow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на From Cell.
        /// </summary>
        public static string DirectInputType_Cell {
            get {
                return ResourceManager.GetString("DirectInputType_Cell", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на From Wiring.
        /// </summary>
        public static string DirectInputType_Wire {
            get {
                return ResourceManager.GetString("DirectInputType_Wire", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вариант A.
        /// </summary>
        public static string FittingType_A {
            get {
                return ResourceManager.GetString("FittingType_A", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вариант B.
        /// </summary>
        public static string FittingType_B {
            get {
                return ResourceManager.GetString("FittingType_B", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Аммиак.
        /// </summary>
        public static string GasReagent_Ammiac {
            get {
                return ResourceManager.GetString("GasReagent_Ammiac", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Углекислый газ.
        /// </summary>
        public static string GasReagent_CO2 {
            get {
                return ResourceManager.GetString("GasReagent_CO2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Изобутан.
        /// </summary>
        public static string GasReagent_IsoButan {
            get {
                return ResourceManager.GetString("GasReagent_IsoButan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Метан.
        /// </summary>
        public static string GasReagent_Methan {
            get {
                return ResourceManager.GetString("GasReagent_Methan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет.
        /// </summary>
        public static string GasReagent_Not {
            get {
                return ResourceManager.GetString("GasReagent_Not", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выкл.
        /// </summary>
        public static string Helper_Off {
            get {
                return ResourceManager.GetString("Helper_Off", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вкл.
        /// </summary>
        public static string Helper_On {
            get {
                return ResourceManager.GetString("Helper_On", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не определен.
        /// </summary>
        public static string Helper_Unknown {
            get {
                return ResourceManager.GetString("Helper_Unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отрицательная.
        /// </summary>
        public static string Polarity_Negative {
            get {
                return ResourceManager.GetString("Polarity_Negative", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Положительная.
        /// </summary>
        public static string Polarity_Positive {
            get {
                return ResourceManager.GetString("Polarity_Positive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Проверка (600-600) а.е.м.
        /// </summary>
        public static string ScanType_China {
            get {
                return ResourceManager.GetString("ScanType_China", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нормальный.
        /// </summary>
        public static string ScanType_Normal {
            get {
                return ResourceManager.GetString("ScanType_Normal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Динамический.
        /// </summary>
        public static string ScanType_tSim {
            get {
                return ResourceManager.GetString("ScanType_tSim", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Текущая настройка.
        /// </summary>
        public static string SettingsFile_SettingsFile_Текущая_настройка {
            get {
                return ResourceManager.GetString("SettingsFile_SettingsFile_Текущая_настройка", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Длительность методики ({0}) больше времени анализа ({1}).
        /// </summary>
        public static string TSimConverter_FillErrors_Длительность_методики__0__больше_времени_анализа__1_ {
            get {
                return ResourceManager.GetString("TSimConverter_FillErrors_Длительность_методики__0__больше_времени_анализа__1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Длительность скана ({0}) больше заданной ({1}) в сегменте ({2}).
        /// </summary>
        public static string TSimConverter_FillErrors_Длительность_скана__0__больше_заданной__1__в_сегменте__2_ {
            get {
                return ResourceManager.GetString("TSimConverter_FillErrors_Длительность_скана__0__больше_заданной__1__в_сегменте__2_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Скорость сканирования ({0}) больше максимальной ({1}) в сегменте ({2}).
        /// </summary>
        public static string TSimConverter_FillErrors_Скорость_сканирования__0__больше_максимальной__1__в_сегменте__2_ {
            get {
                return ResourceManager.GetString("TSimConverter_FillErrors_Скорость_сканирования__0__больше_максимальной__1__в_сегменте__2_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Химическая (CI).
        /// </summary>
        public static string TypeIonization_CI {
            get {
                return ResourceManager.GetString("TypeIonization_CI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Электронная (EI).
        /// </summary>
        public static string TypeIonization_EI {
            get {
                return ResourceManager.GetString("TypeIonization_EI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В MSDSet.
        /// </summary>
        public static string TypeLengthAnalysis_MSDSet {
            get {
                return ResourceManager.GetString("TypeLengthAnalysis_MSDSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Как у Chrom.
        /// </summary>
        public static string TypeLengthAnalysis_SameChrom {
            get {
                return ResourceManager.GetString("TypeLengthAnalysis_SameChrom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Значение.
        /// </summary>
        public static string TypeLengthAnalysis_Value {
            get {
                return ResourceManager.GetString("TypeLengthAnalysis_Value", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Центроидная.
        /// </summary>
        public static string TypeRegistration_Centroid {
            get {
                return ResourceManager.GetString("TypeRegistration_Centroid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Профильная.
        /// </summary>
        public static string TypeRegistration_Profile {
            get {
                return ResourceManager.GetString("TypeRegistration_Profile", resourceCulture);
            }
        }
    }
}
