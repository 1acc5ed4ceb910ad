/*
 * Provides the sensitivity processing plugin's identity, order and display texts through explicit
 * interface members. Unlike NoiseProcess, this class carries no PluginExport attribute.
 */
using Rennodex.Chromatogram.Model;

namespace Analytic3Core.CheckupCalc
{
  public partial class SensitivityProcess : IProcessPlugin, IPluginInfo, IPluginMetadata, IPluginInit
  {
    public const string ID = "Rennodex.Chromatogram.Sensitivity.Process";
    /// <summary>
    /// Same ORDER as NoiseProcess, so order alone does not separate the two plugins.
    /// </summary>
    public const int ORDER = -300;

    string IPluginMetadata.Id
    {
      get
      {
        return ID;
      }
    }

    int IPluginInfo.Order
    {
      get
      {
        return ORDER;
      }
    }

    string IPluginInfo.Name
    {
      get
      {
        return "Properties.Resources.SensitivityProcess_Name";
      }
    }

    string IPluginInfo.Icon
    {
      get
      {
        return "Properties.Resources.SensitivityPlugin_Icon";
      }
    }

    string IPluginInfo.Group
    {
      get
      {
        return "Properties.Resources.SensitivityProcess_Name";
      }
    }

    string IPluginInfo.Description
    {
      get
      {
        return "Properties.Resources.SensitivityProcess_Description";
      }
    }
  }
}
