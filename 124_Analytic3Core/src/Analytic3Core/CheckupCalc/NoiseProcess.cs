/*
 * Provides the noise processing plugin's identity, order and display texts through explicit
 * interface members. The PluginExport attribute is given the same ID constant that
 * IPluginMetadata.Id returns, so the two values cannot drift apart.
 */
using Rennodex.Chromatogram.Model;

namespace Analytic3Core.CheckupCalc
{
  [PluginExport(ID)]
  public partial class NoiseProcess : IProcessPlugin, IPluginInfo, IPluginMetadata, IPluginInit
  {
    public const string ID = "Rennodex.Chromatogram.Noise.Process";
    /// <summary>
    /// Same order value as SensitivityProcess. Both are one above CheckupProcess's -301.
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
        return "Properties.Resources.NoisePlugin_Name";
      }
    }

    string IPluginInfo.Icon
    {
      get
      {
        return "Properties.Resources.NoisePlugin_Icon";
      }
    }

    string IPluginInfo.Group
    {
      get
      {
        return "Properties.Resources.NoisePlugin_Group";
      }
    }

    string IPluginInfo.Description
    {
      get
      {
        return "Properties.Resources.NoisePlugin_Description";
      }
    }
  }
}
