/*
 * Process-wide singleton holding an observable collection of connection parameters. Replacing
 * Source raises a property change, while edits inside the collection raise that collection's own
 * events.
 */
using System.Collections.ObjectModel;

using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Helpers;


namespace Rennodex.Panel.Aggregator.Scheduler.Helpers
{
  public class DirectConnectionsSource : NotifyPropertyChanged
  {
    
    /// <summary>
    /// Stays null until Source is assigned.
    /// </summary>
    private ObservableCollection<ConnectionParameters> _source;
    public static DirectConnectionsSource Instance => _instance;
    private static readonly DirectConnectionsSource _instance = new();

    public ObservableCollection<ConnectionParameters> Source
    {
      get => _source;
      set => SetProperty(ref _source, value);
    }


  }
}
