namespace Rennodex.Panel.MsdOld.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возврат кэшированного экземпляра ResourceManager, используемого этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Rennodex.Panel.MsdOld.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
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
        ///   Ищет локализованную строку, похожую на Замена уже произведена?.
        /// </summary>
        internal static string ForelinePumpOilUse_Action {
            get {
                return ResourceManager.GetString("ForelinePumpOilUse_Action", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Масла в форвакууме.
        /// </summary>
        internal static string ForelinePumpOilUse_Name {
            get {
                return ResourceManager.GetString("ForelinePumpOilUse_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на официнарные часы.
        /// </summary>
        internal static string MsdCountersUnits_HoursUnit {
            get {
                return ResourceManager.GetString("MsdCountersUnits_HoursUnit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на месяцев.
        /// </summary>
        internal static string MsdCountersUnits_MonthsUnit {
            get {
                return ResourceManager.GetString("MsdCountersUnits_MonthsUnit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отмена.
        /// </summary>
        internal static string MsdDiagnosticsHelper_commandCancel {
            get {
                return ResourceManager.GetString("MsdDiagnosticsHelper_commandCancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отчёт.
        /// </summary>
        internal static string MsdDiagnosticsHelper_commandReport {
            get {
                return ResourceManager.GetString("MsdDiagnosticsHelper_commandReport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Процесс диагностики.
        /// </summary>
        internal static string MsdDiagnosticsHelper_Processing {
            get {
                return ResourceManager.GetString("MsdDiagnosticsHelper_Processing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Диагностика завершена.
        /// </summary>
        internal static string MsdDiagnosticsHelper_Success {
            get {
                return ResourceManager.GetString("MsdDiagnosticsHelper_Success", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Диагностика завершена с ошибками.
        /// </summary>
        internal static string MsdDiagnosticsHelper_Trouble {
            get {
                return ResourceManager.GetString("MsdDiagnosticsHelper_Trouble", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Перегрев умножителя.
        /// </summary>
        internal static string MultiplierOverheating {
            get {
                return ResourceManager.GetString("MultiplierOverheating", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Замена уже произведена?.
        /// </summary>
        internal static string OilFreeForelinePumpAge_Action {
            get {
                return ResourceManager.GetString("OilFreeForelinePumpAge_Action", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Время работы безмасляного форвакуумного насоса.
        /// </summary>
        internal static string OilFreeForelinePumpAge_Name {
            get {
                return ResourceManager.GetString("OilFreeForelinePumpAge_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на MSD v1.
        /// </summary>
        internal static string Plugin_Name_MSD_v1 {
            get {
                return ResourceManager.GetString("Plugin_Name_MSD_v1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Замена уже произведена?.
        /// </summary>
        internal static string TurboPumpBearingUse_Action {
            get {
                return ResourceManager.GetString("TurboPumpBearingUse_Action", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Время работы подшипника турбонасоса.
        /// </summary>
        internal static string TurboPumpBearingUse_Name {
            get {
                return ResourceManager.GetString("TurboPumpBearingUse_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Замена уже произведена?.
        /// </summary>
        internal static string TurboPumpOilCartridgeUse_Action {
            get {
                return ResourceManager.GetString("TurboPumpOilCartridgeUse_Action", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Масла в патроне турбонасоса.
        /// </summary>
        internal static string TurboPumpOilCartridgeUse_Name {
            get {
                return ResourceManager.GetString("TurboPumpOilCartridgeUse_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Замена уже произведена?.
        /// </summary>
        internal static string VacuumFluidOfDiffusionPumpAge_Action {
            get {
                return ResourceManager.GetString("VacuumFluidOfDiffusionPumpAge_Action", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Время работы масла диффузионного насоса.
        /// </summary>
        internal static string VacuumFluidOfDiffusionPumpAge_Name {
            get {
                return ResourceManager.GetString("VacuumFluidOfDiffusionPumpAge_Name", resourceCulture);
            }
        }
    }
}
