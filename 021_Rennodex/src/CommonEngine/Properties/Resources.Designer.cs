namespace CommonEngine.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CommonEngine.Properties.Resources", typeof(Resources).Assembly);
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
        
        public static string ChromatogramToString_Convert_Не_выбрана_ {
            get {
                return ResourceManager.GetString("ChromatogramToString_Convert_Не_выбрана_", resourceCulture);
            }
        }
        
        public static string ChromNumberToString_Convert_Выбрать___ {
            get {
                return ResourceManager.GetString("ChromNumberToString_Convert_Выбрать___", resourceCulture);
            }
        }
        
        public static string ChromsSelector_Выбранные_хроматограммы_обработаны_различными_методами__Контроль_градуировки_не_возможен_ {
            get {
                return ResourceManager.GetString("ChromsSelector_Выбранные_хроматограммы_обработаны_различными_методами__Контроль_град" +
                        "уировки_не_возможен_", resourceCulture);
            }
        }
        
        public static string ChromsSelector_Выбрать_хроматограмму_холостого_анализа {
            get {
                return ResourceManager.GetString("ChromsSelector_Выбрать_хроматограмму_холостого_анализа", resourceCulture);
            }
        }
        
        public static string ChromsSelector_Граудировка {
            get {
                return ResourceManager.GetString("ChromsSelector_Граудировка", resourceCulture);
            }
        }
        
        public static string ChromsSelector_Дата_и_время {
            get {
                return ResourceManager.GetString("ChromsSelector_Дата_и_время", resourceCulture);
            }
        }
        
        public static string ChromsSelector_Номер {
            get {
                return ResourceManager.GetString("ChromsSelector_Номер", resourceCulture);
            }
        }
        
        public static string ChromsSelector_Оператор {
            get {
                return ResourceManager.GetString("ChromsSelector_Оператор", resourceCulture);
            }
        }
        
        public static string ChromsSelector_Проба {
            get {
                return ResourceManager.GetString("ChromsSelector_Проба", resourceCulture);
            }
        }
        
        public static string ChromsSelector_Расчётные_хроматограммы {
            get {
                return ResourceManager.GetString("ChromsSelector_Расчётные_хроматограммы", resourceCulture);
            }
        }
        
        public static string ChromsSelector_Хроматограмма_холостого_анализа_ {
            get {
                return ResourceManager.GetString("ChromsSelector_Хроматограмма_холостого_анализа_", resourceCulture);
            }
        }
        
        public static string ChromsViewer_Брак {
            get {
                return ResourceManager.GetString("ChromsViewer_Брак", resourceCulture);
            }
        }
        
        public static string ChromsViewer_Дата_и_время {
            get {
                return ResourceManager.GetString("ChromsViewer_Дата_и_время", resourceCulture);
            }
        }
        
        public static string ChromsViewer_Номер {
            get {
                return ResourceManager.GetString("ChromsViewer_Номер", resourceCulture);
            }
        }
        
        public static string ChromsViewer_Объём {
            get {
                return ResourceManager.GetString("ChromsViewer_Объём", resourceCulture);
            }
        }
        
        public static string Common_CheckLicense_ {
            get {
                return ResourceManager.GetString("Common_CheckLicense_", resourceCulture);
            }
        }
        
        public static string Common_CheckLicense_Внимание {
            get {
                return ResourceManager.GetString("Common_CheckLicense_Внимание", resourceCulture);
            }
        }
        
        public static string LGCommands__about_О_программе {
            get {
                return ResourceManager.GetString("LGCommands__about_О_программе", resourceCulture);
            }
        }
        
        public static string LGCommands__chooseZeroChromEx_Обзор {
            get {
                return ResourceManager.GetString("LGCommands__chooseZeroChromEx_Обзор", resourceCulture);
            }
        }
        
        public static string LGCommands__help_Руководство_пользователя {
            get {
                return ResourceManager.GetString("LGCommands__help_Руководство_пользователя", resourceCulture);
            }
        }
        
        public static string MainWindow_BuildCaption_Taldavel_Аналитик {
            get {
                return ResourceManager.GetString("MainWindow_BuildCaption_Taldavel_Аналитик", resourceCulture);
            }
        }
        
        public static string MainWindow_Calc {
            get {
                return ResourceManager.GetString("MainWindow_Calc", resourceCulture);
            }
        }
        
        public static string MainWindow_CalcExecuted_ {
            get {
                return ResourceManager.GetString("MainWindow_CalcExecuted_", resourceCulture);
            }
        }
        
        public static string MainWindow_CalcExecuted_Сообщение {
            get {
                return ResourceManager.GetString("MainWindow_CalcExecuted_Сообщение", resourceCulture);
            }
        }
        
        public static string MainWindow_Help {
            get {
                return ResourceManager.GetString("MainWindow_Help", resourceCulture);
            }
        }
        
        public static string MainWindow_MainWindow_Детальный_углеводородный_анализ_2 {
            get {
                return ResourceManager.GetString("MainWindow_MainWindow_Детальный_углеводородный_анализ_2", resourceCulture);
            }
        }
        
        public static string MainWindow_MainWindow_Неопределившаяся_программа {
            get {
                return ResourceManager.GetString("MainWindow_MainWindow_Неопределившаяся_программа", resourceCulture);
            }
        }
        
        public static string MainWindow_MainWindow_Ошибка_ {
            get {
                return ResourceManager.GetString("MainWindow_MainWindow_Ошибка_", resourceCulture);
            }
        }
        
        public static string MainWindow_MainWindow_Ошибка_при_загрузке_хроматограммы {
            get {
                return ResourceManager.GetString("MainWindow_MainWindow_Ошибка_при_загрузке_хроматограммы", resourceCulture);
            }
        }
        
        public static string MainWindow_MainWindow_Taldavel_Cжиженый_газ_2 {
            get {
                return ResourceManager.GetString("MainWindow_MainWindow_Taldavel_Cжиженый_газ_2", resourceCulture);
            }
        }
        
        public static string MainWindow_MainWindow_Taldavel_Gasoline {
            get {
                return ResourceManager.GetString("MainWindow_MainWindow_Taldavel_Gasoline", resourceCulture);
            }
        }
        
        public static string MainWindow_MainWindow_Taldavel_Дистилляция {
            get {
                return ResourceManager.GetString("MainWindow_MainWindow_Taldavel_Дистилляция", resourceCulture);
            }
        }
        
        public static string MainWindow_MainWindow_Taldavel_поверка {
            get {
                return ResourceManager.GetString("MainWindow_MainWindow_Taldavel_поверка", resourceCulture);
            }
        }
        
        public static string MainWindow_tabChrom_Пакет_для_плагинов {
            get {
                return ResourceManager.GetString("MainWindow_tabChrom_Пакет_для_плагинов", resourceCulture);
            }
        }
        
        public static string MainWindow_UnLock__________Дополнительные_функции_разблокированы____ {
            get {
                return ResourceManager.GetString("MainWindow_UnLock__________Дополнительные_функции_разблокированы____", resourceCulture);
            }
        }
        
        public static string MainWindow_Выбор_хроматограмм {
            get {
                return ResourceManager.GetString("MainWindow_Выбор_хроматограмм", resourceCulture);
            }
        }
        
        public static string MainWindow_Выполнить_расчёт {
            get {
                return ResourceManager.GetString("MainWindow_Выполнить_расчёт", resourceCulture);
            }
        }
        
        public static string MainWindow_Градуировка {
            get {
                return ResourceManager.GetString("MainWindow_Градуировка", resourceCulture);
            }
        }
        
        public static string MainWindow_Загрузка_хроматограмм___ {
            get {
                return ResourceManager.GetString("MainWindow_Загрузка_хроматограмм___", resourceCulture);
            }
        }
        
        public static string MainWindow_Комментарии {
            get {
                return ResourceManager.GetString("MainWindow_Комментарии", resourceCulture);
            }
        }
        
        public static string MainWindow_Настройки {
            get {
                return ResourceManager.GetString("MainWindow_Настройки", resourceCulture);
            }
        }
        
        public static string MainWindow_Сообщения {
            get {
                return ResourceManager.GetString("MainWindow_Сообщения", resourceCulture);
            }
        }
        
        public static string MainWindow_Хроматограмма_холостого_анализа_ {
            get {
                return ResourceManager.GetString("MainWindow_Хроматограмма_холостого_анализа_", resourceCulture);
            }
        }
        
        public static string ProcessToString_ToString_Пусто {
            get {
                return ResourceManager.GetString("ProcessToString_ToString_Пусто", resourceCulture);
            }
        }
        
        public static string ProjectEx_ClearLastError_ {
            get {
                return ResourceManager.GetString("ProjectEx_ClearLastError_", resourceCulture);
            }
        }
        
        public static string ProjectEx_LoadChrom_ {
            get {
                return ResourceManager.GetString("ProjectEx_LoadChrom_", resourceCulture);
            }
        }
        
        public static string ProjectEx_LoadSupportChrom_ {
            get {
                return ResourceManager.GetString("ProjectEx_LoadSupportChrom_", resourceCulture);
            }
        }
        
        public static string ProjectEx_LoadZeroChrom_ {
            get {
                return ResourceManager.GetString("ProjectEx_LoadZeroChrom_", resourceCulture);
            }
        }
        
        public static string ProjectEx_Save_ {
            get {
                return ResourceManager.GetString("ProjectEx_Save_", resourceCulture);
            }
        }
        
        public static string ViewerLog_Важность {
            get {
                return ResourceManager.GetString("ViewerLog_Важность", resourceCulture);
            }
        }
        
        public static string ViewerLog_Источник {
            get {
                return ResourceManager.GetString("ViewerLog_Источник", resourceCulture);
            }
        }
        
        public static string ViewerLog_Описание {
            get {
                return ResourceManager.GetString("ViewerLog_Описание", resourceCulture);
            }
        }
        
        public static string WindowZeroChrom_Отмена {
            get {
                return ResourceManager.GetString("WindowZeroChrom_Отмена", resourceCulture);
            }
        }
        
        public static string WindowZeroChrom_Хорошо {
            get {
                return ResourceManager.GetString("WindowZeroChrom_Хорошо", resourceCulture);
            }
        }
        
        public static string Выберите_хроматограмму_холостого_анализа {
            get {
                return ResourceManager.GetString("Выберите_хроматограмму_холостого_анализа", resourceCulture);
            }
        }
        
        public static string Исправить {
            get {
                return ResourceManager.GetString("Исправить", resourceCulture);
            }
        }
        
        public static string Taldavel_расчёт {
            get {
                return ResourceManager.GetString("Taldavel_расчёт", resourceCulture);
            }
        }
    }
}
