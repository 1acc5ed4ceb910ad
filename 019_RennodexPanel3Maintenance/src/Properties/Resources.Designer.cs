namespace Rennodex.Panel3.Maintenance.Properties {
    /// <summary>
    ///   Класс ресурсов со строгой типизацией для поиска локализованных строк и пр.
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
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Rennodex.Panel3.Maintenance.Properties.Resources", typeof(Resources).Assembly);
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
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string MaintenanceOperations_CheckupDescription {
            get {
                return ResourceManager.GetString("MaintenanceOperations_CheckupDescription", resourceCulture);
            }
        }
        
        internal static string MaintenanceOperations_CheckupInstruction {
            get {
                return ResourceManager.GetString("MaintenanceOperations_CheckupInstruction", resourceCulture);
            }
        }
        
        internal static string MaintenanceOperations_ColumnConditioningDescription {
            get {
                return ResourceManager.GetString("MaintenanceOperations_ColumnConditioningDescription", resourceCulture);
            }
        }
        
        internal static string MaintenanceOperations_ColumnConditioningInstruction {
            get {
                return ResourceManager.GetString("MaintenanceOperations_ColumnConditioningInstruction", resourceCulture);
            }
        }
        
        internal static string MaintenanceOperations_DetectorCleaningDescription {
            get {
                return ResourceManager.GetString("MaintenanceOperations_DetectorCleaningDescription", resourceCulture);
            }
        }
        
        internal static string MaintenanceOperations_DetectorCleaningInstruction {
            get {
                return ResourceManager.GetString("MaintenanceOperations_DetectorCleaningInstruction", resourceCulture);
            }
        }
        
        internal static string MaintenanceOperations_DetectorOperationDescription {
            get {
                return ResourceManager.GetString("MaintenanceOperations_DetectorOperationDescription", resourceCulture);
            }
        }
        
        internal static string MaintenanceOperations_DetectorOperationInstruction {
            get {
                return ResourceManager.GetString("MaintenanceOperations_DetectorOperationInstruction", resourceCulture);
            }
        }
        
        internal static string MaintenanceOperations_FiltersRegenirationDescription {
            get {
                return ResourceManager.GetString("MaintenanceOperations_FiltersRegenirationDescription", resourceCulture);
            }
        }
        
        internal static string MaintenanceOperations_FiltersRegenirationInstruction {
            get {
                return ResourceManager.GetString("MaintenanceOperations_FiltersRegenirationInstruction", resourceCulture);
            }
        }
        
        internal static string MaintenanceOperations_GasLinesImpermeabilityDescription {
            get {
                return ResourceManager.GetString("MaintenanceOperations_GasLinesImpermeabilityDescription", resourceCulture);
            }
        }
        
        internal static string MaintenanceOperations_GasLinesImpermeabilityInstruction {
            get {
                return ResourceManager.GetString("MaintenanceOperations_GasLinesImpermeabilityInstruction", resourceCulture);
            }
        }
        
        internal static string MaintenanceOperations_HplcSyringeOperationDescription {
            get {
                return ResourceManager.GetString("MaintenanceOperations_HplcSyringeOperationDescription", resourceCulture);
            }
        }
        
        internal static string MaintenanceOperations_HplcSyringeOperationInstruction__ {
            get {
                return ResourceManager.GetString("MaintenanceOperations_HplcSyringeOperationInstruction__", resourceCulture);
            }
        }
        
        internal static string MaintenanceOperations_InletDescription {
            get {
                return ResourceManager.GetString("MaintenanceOperations_InletDescription", resourceCulture);
            }
        }
        
        internal static string MaintenanceOperations_InletInstruction {
            get {
                return ResourceManager.GetString("MaintenanceOperations_InletInstruction", resourceCulture);
            }
        }
        
        internal static string MaintenanceOperations_InputPressureDescription {
            get {
                return ResourceManager.GetString("MaintenanceOperations_InputPressureDescription", resourceCulture);
            }
        }
        
        internal static string MaintenanceOperations_InputPressureInstruction {
            get {
                return ResourceManager.GetString("MaintenanceOperations_InputPressureInstruction", resourceCulture);
            }
        }
        
        internal static string MaintenanceOperations_LinerCleaningDescription {
            get {
                return ResourceManager.GetString("MaintenanceOperations_LinerCleaningDescription", resourceCulture);
            }
        }
        
        internal static string MaintenanceOperations_LinerCleaningInstruction {
            get {
                return ResourceManager.GetString("MaintenanceOperations_LinerCleaningInstruction", resourceCulture);
            }
        }
        
        internal static string MaintenanceOperations_LinerPackingReplacementDescription {
            get {
                return ResourceManager.GetString("MaintenanceOperations_LinerPackingReplacementDescription", resourceCulture);
            }
        }
        
        internal static string MaintenanceOperations_LinerPackingReplacementInstruction {
            get {
                return ResourceManager.GetString("MaintenanceOperations_LinerPackingReplacementInstruction", resourceCulture);
            }
        }
        
        internal static string MaintenanceOperations_MsdDiagnosticOperationDescription {
            get {
                return ResourceManager.GetString("MaintenanceOperations_MsdDiagnosticOperationDescription", resourceCulture);
            }
        }
        
        internal static string MaintenanceOperations_MsdDiagnosticOperationInstruction {
            get {
                return ResourceManager.GetString("MaintenanceOperations_MsdDiagnosticOperationInstruction", resourceCulture);
            }
        }
        
        internal static string MaintenanceOperations_MsdQuickSetupOperationDescription {
            get {
                return ResourceManager.GetString("MaintenanceOperations_MsdQuickSetupOperationDescription", resourceCulture);
            }
        }
        
        internal static string MaintenanceOperations_MsdQuickSetupOperationInstruction {
            get {
                return ResourceManager.GetString("MaintenanceOperations_MsdQuickSetupOperationInstruction", resourceCulture);
            }
        }
        
        internal static string ParameterOperation__units {
            get {
                return ResourceManager.GetString("ParameterOperation__units", resourceCulture);
            }
        }
        
        internal static string PeripheryPageExternalControl_ReSendMethod {
            get {
                return ResourceManager.GetString("PeripheryPageExternalControl_ReSendMethod", resourceCulture);
            }
        }
        
        internal static string PeripheryPageExternalControl_ReSendMethodOn {
            get {
                return ResourceManager.GetString("PeripheryPageExternalControl_ReSendMethodOn", resourceCulture);
            }
        }
        
        internal static string PeripheryPageExternalControl_Settings {
            get {
                return ResourceManager.GetString("PeripheryPageExternalControl_Settings", resourceCulture);
            }
        }
        
        internal static string PeripheryPageExternalControl_WaitReadyTime {
            get {
                return ResourceManager.GetString("PeripheryPageExternalControl_WaitReadyTime", resourceCulture);
            }
        }
        
        internal static string TimeMaintenanceOperation__units {
            get {
                return ResourceManager.GetString("TimeMaintenanceOperation__units", resourceCulture);
            }
        }
    }
}
