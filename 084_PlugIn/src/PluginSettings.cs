using System.Collections.Generic;
using System.Collections.ObjectModel;
using PlugIn.Connections;
using PlugIn.Helpers;

namespace PlugIn
{
    /// <summary>
    /// What the host hands a plug-in before Run: the selection, the analyses, the limits, the
    /// options and the open database.
    /// </summary>
    public class PluginSettings
    {
        public int Accuracy { get; set; }
        public bool RecommendedOneAndHalf { get; set; }
        public bool ShowNotAnalysedComponent { get; set; }
        public bool ShowMainGasDefectWithoutExceeding { get; set; }
        public ObservableCollection<Analyse> Analyses { get; set; }
        public Analyse SelectedAnalyse { get; set; }
        public Transformer SelectedTransformer { get; set; }
        public TreeNode SelectedTreeNode { get; set; }
        public ConcentrationUnit UnitConcentrationForTransformer { get; set; }
        public ConcentrationUnit UnitConcentrationForEnter { get; set; }
        public ObservableCollection<SetupTable> VoltageClasses { get; set; }
        public EnergyConnection Connection { get; set; }
        public List<IPlugin> Plugins { get; set; }
        public Defect Defects { get; set; }
        public List<DefectiveTransformer> DefectiveTransformers { get; set; }
    }

    /// <summary>
    /// What a plug-in hands back after Run: its rows, ratios and conclusion, and the graphical
    /// method's picture and conclusion for the report.
    /// </summary>
    public class ReturnedData
    {
        public List<CalculationAnalyse> CalculatedData { get; set; }
        public List<Attitude> Attitudes { get; set; }
        public string Conclusion { get; set; }
        public string GraphicalConclusion { get; set; }
        public string Image { get; set; }
    }
}
