namespace Rennodex.Panel3.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматическим средством, например StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл ресурса .ResX и снова запустите ResGen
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Rennodex.Panel3.Properties.Resources", typeof(Resources).Assembly);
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
        ///   Ищет локализованную строку, похожую на Стандартный веб-профиль Panel 3.2.
        ///build 3.2.1970.703
        ///Дата сборки 06.09.2020
        ///Настраиваемый профиль&lt;br /&gt;.
        /// </summary>
        public static string About {
            get {
                return ResourceManager.GetString("About", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обращение к серверу oxygenSensor для изменения состояния охлаждения прибора (выключает микрокулер и остужает масс-спектрометр).
        /// </summary>
        public static string Command_Cooling_Description {
            get {
                return ResourceManager.GetString("Command_Cooling_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обращение к серверу powerController для изменения состояния зажигания масс-спектрометра.
        /// </summary>
        public static string Command_Ignition_Description {
            get {
                return ResourceManager.GetString("Command_Ignition_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обращение к серверу powerController для перезагрузки вычислительного блок анализатора и панели управления.
        /// </summary>
        public static string Command_Reboot_Description {
            get {
                return ResourceManager.GetString("Command_Reboot_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обращение к серверу gcSvc для запуска выполнения анализа.
        /// </summary>
        public static string Command_RunConfig_Description {
            get {
                return ResourceManager.GetString("Command_RunConfig_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обращение к серверу gc для запуска анализа.
        /// </summary>
        public static string Command_RunMode_Description {
            get {
                return ResourceManager.GetString("Command_RunMode_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обращение к серверу powerController для перевода панели управления в спящий режим без выключения (электропитание приборов при этом сохраняется).
        /// </summary>
        public static string Command_Sleep_Description {
            get {
                return ResourceManager.GetString("Command_Sleep_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обращение к серверу scheduler для запуска выполнения процесса.
        /// </summary>
        public static string Command_StartSchedyler_Description {
            get {
                return ResourceManager.GetString("Command_StartSchedyler_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обращение к серверу scheduler для прерывания выполнения процесса.
        /// </summary>
        public static string Command_StartStopScheduler_Description {
            get {
                return ResourceManager.GetString("Command_StartStopScheduler_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обращение к серверу msdService для выполнения полного отключения вакуума. Команда может не выполняться в случае невозможности проведения данной процедуры..
        /// </summary>
        public static string Command_StopMsd_Description {
            get {
                return ResourceManager.GetString("Command_StopMsd_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обращение к серверу msdService для выключения высоковакуумного насоса.
        /// </summary>
        public static string Command_StopPump_Description {
            get {
                return ResourceManager.GetString("Command_StopPump_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обращение к серверу timeBaseService для изменения синхронизации времени.
        /// </summary>
        public static string Command_Test_Description {
            get {
                return ResourceManager.GetString("Command_Test_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обращение к серверу powerController для выключения прибора и контроллера управления.
        /// </summary>
        public static string Command_TurnOff_Description {
            get {
                return ResourceManager.GetString("Command_TurnOff_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Перевод панели управления в блокировку запуска режима вакуумирования анализатора..
        /// </summary>
        public static string Command_VacuumInterlock_Description {
            get {
                return ResourceManager.GetString("Command_VacuumInterlock_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованный массив байтов typeof(byte[]).
        /// </summary>
        public static byte[] expert {
            get {
                object obj = ResourceManager.GetObject("expert", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ресурс ({0}) {1} не найден..
        /// </summary>
        public static string p404 {
            get {
                return ResourceManager.GetString("p404", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованный массив байтов typeof(byte[]).
        /// </summary>
        public static byte[] Pq_test_profile {
            get {
                object obj = ResourceManager.GetObject("Pq_test_profile", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новый профиль &lt;{id}&gt;.
        /// </summary>
        public static string ProfileManagerChannel_NewProfileName {
            get {
                return ResourceManager.GetString("ProfileManagerChannel_NewProfileName", resourceCulture);
            }
        }
    }
}
