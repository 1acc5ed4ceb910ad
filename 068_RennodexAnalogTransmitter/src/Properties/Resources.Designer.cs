namespace Rennodex.AnalogTransmitter.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл ресурса .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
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
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Rennodex.AnalogTransmitter.Properties.Resources", typeof(Resources).Assembly);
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
        ///   Ищет локализованную строку, похожую на Channel.
        /// </summary>
        public static string Channel {
            get {
                return ResourceManager.GetString("Channel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 0-20 mA.
        /// </summary>
        public static string ChannelRange_mA0_20 {
            get {
                return ResourceManager.GetString("ChannelRange_mA0_20", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 4-20 mA.
        /// </summary>
        public static string ChannelRange_mA4_20 {
            get {
                return ResourceManager.GetString("ChannelRange_mA4_20", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 0-10V.
        /// </summary>
        public static string ChannelRange_V0_10 {
            get {
                return ResourceManager.GetString("ChannelRange_V0_10", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Concentration.
        /// </summary>
        public static string Concentration {
            get {
                return ResourceManager.GetString("Concentration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Concentration is out of output range.
        /// </summary>
        public static string ConcentrationOutOfRange {
            get {
                return ResourceManager.GetString("ConcentrationOutOfRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Crash.
        /// </summary>
        public static string Crash {
            get {
                return ResourceManager.GetString("Crash", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Date.
        /// </summary>
        public static string Date {
            get {
                return ResourceManager.GetString("Date", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Analysis Periodicity.
        /// </summary>
        public static string DigitalChannelCommandType_AnalysisPeriodicity {
            get {
                return ResourceManager.GetString("DigitalChannelCommandType_AnalysisPeriodicity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Gas Contamination.
        /// </summary>
        public static string DigitalChannelCommandType_GasContamination {
            get {
                return ResourceManager.GetString("DigitalChannelCommandType_GasContamination", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Local Fire.
        /// </summary>
        public static string DigitalChannelCommandType_LocalFire {
            get {
                return ResourceManager.GetString("DigitalChannelCommandType_LocalFire", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на None.
        /// </summary>
        public static string DigitalChannelCommandType_None {
            get {
                return ResourceManager.GetString("DigitalChannelCommandType_None", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Remote Fire.
        /// </summary>
        public static string DigitalChannelCommandType_RemoteFire {
            get {
                return ResourceManager.GetString("DigitalChannelCommandType_RemoteFire", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Reset Output.
        /// </summary>
        public static string DigitalChannelCommandType_ResetOutput {
            get {
                return ResourceManager.GetString("DigitalChannelCommandType_ResetOutput", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Rotameter#1 Fault.
        /// </summary>
        public static string DigitalChannelCommandType_Rotameter1 {
            get {
                return ResourceManager.GetString("DigitalChannelCommandType_Rotameter1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Rotameter#2 Fault.
        /// </summary>
        public static string DigitalChannelCommandType_Rotameter2 {
            get {
                return ResourceManager.GetString("DigitalChannelCommandType_Rotameter2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Rotameter#3 Fault.
        /// </summary>
        public static string DigitalChannelCommandType_Rotameter3 {
            get {
                return ResourceManager.GetString("DigitalChannelCommandType_Rotameter3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Rotameter#4 Fault.
        /// </summary>
        public static string DigitalChannelCommandType_Rotameter4 {
            get {
                return ResourceManager.GetString("DigitalChannelCommandType_Rotameter4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Rotameter#5 Fault.
        /// </summary>
        public static string DigitalChannelCommandType_Rotameter5 {
            get {
                return ResourceManager.GetString("DigitalChannelCommandType_Rotameter5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Rotameter#6 Fault.
        /// </summary>
        public static string DigitalChannelCommandType_Rotameter6 {
            get {
                return ResourceManager.GetString("DigitalChannelCommandType_Rotameter6", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Rotameter#7 Fault.
        /// </summary>
        public static string DigitalChannelCommandType_Rotameter7 {
            get {
                return ResourceManager.GetString("DigitalChannelCommandType_Rotameter7", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Temperature Out-of-Tolerance.
        /// </summary>
        public static string DigitalChannelCommandType_TemperatureOutOfTolerance {
            get {
                return ResourceManager.GetString("DigitalChannelCommandType_TemperatureOutOfTolerance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 0-20 mA.
        /// </summary>
        public static string InputAnalogRange_mA020 {
            get {
                return ResourceManager.GetString("InputAnalogRange_mA020", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 4-20 mA.
        /// </summary>
        public static string InputAnalogRange_mA420 {
            get {
                return ResourceManager.GetString("InputAnalogRange_mA420", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 4-20 mA BurnOut.
        /// </summary>
        public static string InputAnalogRange_mA420BurnOut {
            get {
                return ResourceManager.GetString("InputAnalogRange_mA420BurnOut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Log.
        /// </summary>
        public static string Log {
            get {
                return ResourceManager.GetString("Log", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на No connection.
        /// </summary>
        public static string NoConnection {
            get {
                return ResourceManager.GetString("NoConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на OutputSignal.
        /// </summary>
        public static string OutputSignal {
            get {
                return ResourceManager.GetString("OutputSignal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Unit.
        /// </summary>
        public static string Unit {
            get {
                return ResourceManager.GetString("Unit", resourceCulture);
            }
        }
    }
}
