/*
 * Abstract base for the scheduler's processing steps. It holds the active flag, a comment and the
 * instrument handle, and runs the step through Work. Init must attach an instrument before Work,
 * because subclasses call Instrument in DoWork. The XmlInclude list lets XmlSerializer read and
 * write the listed subclasses through this base type.
 */
using System.Threading;
using System.Xml.Serialization;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Plugin.Common;
namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Events.Model
{
    [XmlInclude(typeof(SetParamProcessingItem))]
    [XmlInclude(typeof(WaitForTimeProcessingItem))]
    [XmlInclude(typeof(SetVariablesProcessingItem))]
    [XmlInclude(typeof(GetParamValueProcessingItem))]
    [XmlInclude(typeof(TestVacuumProcessingItem))]
    [XmlInclude(typeof(TestVacuumSummarizingProcessingItem))]
    [XmlInclude(typeof(ChromatographCommandProcessingItem))]
    [XmlInclude(typeof(WaitForParamValueProcessingItem))]
    public abstract class ProcessingItem : NotifyPropertyChanged, IPluginMetadata
    {
        /// <summary>
        /// Steps start active unless the stored or edited value turns them off.
        /// </summary>
        private bool _isActive = true;
        private string _comment;
        public const string IsActivePropertyName = "IsActive";
        public const string CommentPropertyName = "Comment";
        public abstract string Id { get; }
        public abstract string Name { get; }

        public bool IsActive
        {
            get => _isActive;
            set => SetProperty(ref _isActive, value, IsActivePropertyName);
        }

        public string Comment
        {
            get => _comment;
            set => SetProperty(ref _comment, value, CommentPropertyName);
        }

        public void Init(IInstrument2 instrument)
        {
            Instrument = instrument;
        }

        /// <summary>
        /// Null until Init is called.
        /// </summary>
        protected IInstrument2 Instrument;

        public const string IsBusyPropertyName = "IsBusy";

        private bool _isBusy;

        /// <summary>
        /// Runtime state only, so XmlIgnore keeps it out of serialized step definitions.
        /// </summary>
        [XmlIgnore]
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value, IsBusyPropertyName);
        }

        /// <summary>
        /// Raises IsBusy, waits one second, and then runs the subclass's DoWork. The finally block
        /// clears IsBusy even when DoWork throws, so a bound view never stays stuck in the busy
        /// state.
        /// </summary>
        public ProcessingResult Work()
        {
            IsBusy = true;
            try
            {
                Thread.Sleep(1000);
                return DoWork();
            }
            finally
            {
                IsBusy = false;
            }
        }

        protected abstract ProcessingResult DoWork();
        /// <summary>
        /// Each subclass returns a new blank instance of its own type.
        /// </summary>
        public abstract ProcessingItem CreateInstance();
    }
}
