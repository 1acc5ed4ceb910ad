namespace Rennodex.Panel.SimplePM3.Properties {
    /// <summary>
    ///   Strongly typed access to the strings of Resources.resx.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Rennodex.Panel.SimplePM3.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string CheckInputPressureOperation_Description {
            get {
                return ResourceManager.GetString("CheckInputPressureOperation_Description", resourceCulture);
            }
        }
        
        internal static string CheckInputPressureOperation_Instruction {
            get {
                return ResourceManager.GetString("CheckInputPressureOperation_Instruction", resourceCulture);
            }
        }
        
        internal static string CheckupOperation_Description {
            get {
                return ResourceManager.GetString("CheckupOperation_Description", resourceCulture);
            }
        }
        
        internal static string CheckupOperation_Instruction {
            get {
                return ResourceManager.GetString("CheckupOperation_Instruction", resourceCulture);
            }
        }
        
        internal static string ColumnConditioningOperation_Description {
            get {
                return ResourceManager.GetString("ColumnConditioningOperation_Description", resourceCulture);
            }
        }
        
        internal static string ColumnConditioningOperation_Instruction {
            get {
                return ResourceManager.GetString("ColumnConditioningOperation_Instruction", resourceCulture);
            }
        }
        
        internal static string DetectorCleaningOperation_Description {
            get {
                return ResourceManager.GetString("DetectorCleaningOperation_Description", resourceCulture);
            }
        }
        
        internal static string DetectorCleaningOperation_Instruction {
            get {
                return ResourceManager.GetString("DetectorCleaningOperation_Instruction", resourceCulture);
            }
        }
        
        internal static string FilterRegenerationOperation_Description {
            get {
                return ResourceManager.GetString("FilterRegenerationOperation_Description", resourceCulture);
            }
        }
        
        internal static string FilterRegenerationOperation_Instruction {
            get {
                return ResourceManager.GetString("FilterRegenerationOperation_Instruction", resourceCulture);
            }
        }
        
        internal static string GasLinesImpermeabilityOperation_Description {
            get {
                return ResourceManager.GetString("GasLinesImpermeabilityOperation_Description", resourceCulture);
            }
        }
        
        internal static string GasLinesImpermeabilityOperation_Instruction {
            get {
                return ResourceManager.GetString("GasLinesImpermeabilityOperation_Instruction", resourceCulture);
            }
        }
        
        internal static string LinerCleaningOperation_Description {
            get {
                return ResourceManager.GetString("LinerCleaningOperation_Description", resourceCulture);
            }
        }
        
        internal static string LinerCleaningOperation_Instruction {
            get {
                return ResourceManager.GetString("LinerCleaningOperation_Instruction", resourceCulture);
            }
        }
        
        internal static string LinerPackingReplacementOperation1_Description {
            get {
                return ResourceManager.GetString("LinerPackingReplacementOperation1_Description", resourceCulture);
            }
        }
        
        internal static string LinerPackingReplacementOperation1_Instruction {
            get {
                return ResourceManager.GetString("LinerPackingReplacementOperation1_Instruction", resourceCulture);
            }
        }
        
        internal static string LinerPackingReplacementOperation2_Description {
            get {
                return ResourceManager.GetString("LinerPackingReplacementOperation2_Description", resourceCulture);
            }
        }
        
        internal static string Start1Operation_Description {
            get {
                return ResourceManager.GetString("Start1Operation_Description", resourceCulture);
            }
        }
        
        internal static string Start1Operation_Instruction {
            get {
                return ResourceManager.GetString("Start1Operation_Instruction", resourceCulture);
            }
        }
        
        internal static string Start2Operation_Description {
            get {
                return ResourceManager.GetString("Start2Operation_Description", resourceCulture);
            }
        }
    }
}
