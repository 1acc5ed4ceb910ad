namespace CommonEngineEx.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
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
        ///   Возвращает кэшированный экземпляр ResourceManager, используемый этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CommonEngineEx.Properties.Resources", typeof(Resources).Assembly);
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
        ///   Ищет локализованную строку, похожую на &quot;Исправить.&quot;.
        /// </summary>
        public static string Button_Content_Исправить {
            get {
                return ResourceManager.GetString("Button_Content_Исправить", resourceCulture);
            }
        }
        
        public static string Calc_CalcExecuted_ {
            get {
                return ResourceManager.GetString("Calc_CalcExecuted_", resourceCulture);
            }
        }
        
        public static string Calc_CalcExecuted_Сообщение {
            get {
                return ResourceManager.GetString("Calc_CalcExecuted_Сообщение", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполнение расчёта.
        /// </summary>
        public static string Calc_Execute_Выполнение_расчёта {
            get {
                return ResourceManager.GetString("Calc_Execute_Выполнение_расчёта", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Загрузка хроматограмм..
        /// </summary>
        public static string Calc_Execute_Загрузка_хроматограмм___ {
            get {
                return ResourceManager.GetString("Calc_Execute_Загрузка_хроматограмм___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполнить расчёт.
        /// </summary>
        public static string Commands_Commands_Выполнить_расчёт {
            get {
                return ResourceManager.GetString("Commands_Commands_Выполнить_расчёт", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на О программе....
        /// </summary>
        public static string Commands_Commands_О_программе___ {
            get {
                return ResourceManager.GetString("Commands_Commands_О_программе___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Справка.
        /// </summary>
        public static string Commands_Commands_Справка {
            get {
                return ResourceManager.GetString("Commands_Commands_Справка", resourceCulture);
            }
        }
        
        public static string Common_CheckLicense_ {
            get {
                return ResourceManager.GetString("Common_CheckLicense_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Внимание.
        /// </summary>
        public static string Common_CheckLicense_Внимание {
            get {
                return ResourceManager.GetString("Common_CheckLicense_Внимание", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выбор хроматограмм.
        /// </summary>
        public static string MainWindow_Выбор_хроматограмм {
            get {
                return ResourceManager.GetString("MainWindow_Выбор_хроматограмм", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Комментарии.
        /// </summary>
        public static string MainWindow_Комментарии {
            get {
                return ResourceManager.GetString("MainWindow_Комментарии", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройки.
        /// </summary>
        public static string MainWindow_Настройки {
            get {
                return ResourceManager.GetString("MainWindow_Настройки", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на О программе....
        /// </summary>
        public static string MainWindow_О_программе___ {
            get {
                return ResourceManager.GetString("MainWindow_О_программе___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Расчёт.
        /// </summary>
        public static string MainWindow_Расчёт {
            get {
                return ResourceManager.GetString("MainWindow_Расчёт", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сообщения.
        /// </summary>
        public static string MainWindow_Сообщения {
            get {
                return ResourceManager.GetString("MainWindow_Сообщения", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Справка.
        /// </summary>
        public static string MainWindow_Справка {
            get {
                return ResourceManager.GetString("MainWindow_Справка", resourceCulture);
            }
        }
        
        public static string MyMessageBox_Show_ {
            get {
                return ResourceManager.GetString("MyMessageBox_Show_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Важность.
        /// </summary>
        public static string ViewerLog_Важность {
            get {
                return ResourceManager.GetString("ViewerLog_Важность", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Источник.
        /// </summary>
        public static string ViewerLog_Источник {
            get {
                return ResourceManager.GetString("ViewerLog_Источник", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Описание.
        /// </summary>
        public static string ViewerLog_Описание {
            get {
                return ResourceManager.GetString("ViewerLog_Описание", resourceCulture);
            }
        }
    }
}
