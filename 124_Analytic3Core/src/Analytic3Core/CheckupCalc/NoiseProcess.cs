using Rennodex.Chromatogram.Model;

namespace Analytic3Core.CheckupCalc
{
  [PluginExport("Rennodex.Chromatogram.Noise.Process")]
  public partial class NoiseProcess : IProcessPlugin, IPluginInfo, IPluginMetadata, IPluginInit
  {
    /// <summary>
    /// This ID must match the PluginExport attribute string, because the plugin is discovered by
    /// that name.
    /// </summary>
    public const string ID = "Rennodex.Chromatogram.Noise.Process";
    /// <summary>
    /// The noise process shares order -300 with the sensitivity process, one step after the checkup
    /// process at -301.
    /// </summary>
    public const int ORDER = -300;

    string IPluginMetadata.Id
    {
      get
      {
        return "Rennodex.Chromatogram.Noise.Process";
      }
    }

    int IPluginInfo.Order
    {
      get
      {
        return -300;
      }
    }

    string IPluginInfo.Name
    {
      get
      {
        // These return resource key names as plain strings rather than looked-up texts.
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
