/*
 * Settings of a universal group action: an analytic extension id, that extension's settings
 * string, and a flag for grouping by sample name. Every setter goes through SetProperty, so
 * changes raise property-change notifications for bound views.
 */
namespace Rennodex.Panel.Aggregator.Scheduler.GroupActions.Universal
{
  using Rennodex.Panel.Common.Helpers;


  public class UniversalGroupActionSettings : NotifyPropertyChanged
  {
    private string _analyticExtensionId;
    private string _extensionSettings;
    private bool _groupBySampleName;

    public string AnalyticExtensionId
    {
      get => _analyticExtensionId;
      set => SetProperty(ref _analyticExtensionId, value);
    }

    public string ExtensionSettings
    {
      get => _extensionSettings;
      set => SetProperty(ref _extensionSettings, value);
    }

    public bool GroupBySampleName
    {
      get => _groupBySampleName;
      set => SetProperty(ref _groupBySampleName, value);
    }
  }
}
