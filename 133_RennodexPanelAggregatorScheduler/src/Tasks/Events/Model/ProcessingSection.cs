/*
 * A section is a named list of processing items that can be switched on or off, and it passes
 * variables between those items. Items implementing IVariablesContainerProcessingItem hold the
 * variables. Variable-dependent items ask the section for them through events, and initializer
 * items push new variables to it. The section hooks and unhooks those event handlers whenever
 * Items changes. When an initializer item arrives, the section schedules that item's
 * InitVariables. The new variables go into the first container, and a container is created at the
 * top of the list if none exists.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Serialization;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Events.Model
{
    public class ProcessingSection : NotifyPropertyChanged
    {
        public const string IsActivePropertyName = "IsActive";
        private bool _isActive = true;

        public ProcessingSection()
        {
            // Subscribing in the constructor means that every item later added to the initial
            // collection passes through ItemsCollectionChanged and gets its handlers hooked.
            Items.CollectionChanged += ItemsCollectionChanged;

            EnumerableHelper.ProcessAll(Items.OfType<IVariableDependentProcessingItem>(), i =>
            {
                i.OnGetVariable += OnGetVariable;
                i.OnGetVariables += OnGetVariables;
            });

            EnumerableHelper.ProcessAll(Items.OfType<IVariableInitializerProcessingItem>(), i => { i.OnInitVariables += OnInitVariables; });
        }

        /// <summary>
        /// Adds only variables whose Id is not already held by any container in the section.
        /// Variables is read again on every pass, so an Id repeated within one batch is also added
        /// only once: ids Pressure1, Pressure1, Pressure2 add two variables.
        /// </summary>
        private void OnInitVariables(IEnumerable<ProcessingVariable> variables)
        {
            var container = Items.OfType<IVariablesContainerProcessingItem>().FirstOrDefault();
            if (container == null)
            {
                // The new container goes first in the list, and the lookup is repeated so that
                // container is used for the additions below.
                Items.Insert(0, new SetVariablesProcessingItem());
                container = Items.OfType<IVariablesContainerProcessingItem>().FirstOrDefault();
            }

            foreach (var variable in variables)
            {
                if (!Variables.Any(v => v.Id == variable.Id) && container != null)
                {
                    container.AddVariables(variable);
                }
            }
        }

        private IEnumerable<ProcessingVariable> OnGetVariables(IVariableDependentProcessingItem arg)
        {
            return Variables;
        }

        [XmlElement]
        public bool IsActive
        {
            get { return _isActive; }
            set { SetProperty(ref _isActive, value); }
        }

        public const string NamePropertyName = "Name";
        private string _name;

        [XmlAttribute]
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public const string ItemsPropertyName = "Items";
        private ObservableCollection<ProcessingItem> _items = new ObservableCollection<ProcessingItem>();

        [XmlArray]
        [XmlArrayItem(typeof(SetParamProcessingItem))]
        [XmlArrayItem(typeof(WaitForParamValueProcessingItem))]
        [XmlArrayItem(typeof(WaitForTimeProcessingItem))]
        [XmlArrayItem(typeof(TestVacuumProcessingItem))]
        [XmlArrayItem(typeof(SetVariablesProcessingItem))]
        [XmlArrayItem(typeof(GetParamValueProcessingItem))]
        [XmlArrayItem(typeof(TestVacuumSummarizingProcessingItem))]
        [XmlArrayItem(typeof(ChromatographCommandProcessingItem))]
        public ObservableCollection<ProcessingItem> Items
        {
            get { return _items; }
            // The handler moves from the old collection to the new one, so edits to a replaced
            // collection no longer reach this section.
            set
            {
                if (_items != null)
                {
                    _items.CollectionChanged -= ItemsCollectionChanged;
                }

                SetProperty(ref _items, value);

                if (_items != null)
                {
                    _items.CollectionChanged += ItemsCollectionChanged;
                }
            }
        }

        /// <summary>
        /// Old items lose their handlers before new items gain theirs, so a Replace, or a Move that
        /// lists the same item in both, leaves each item subscribed exactly once.
        /// </summary>
        private void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                EnumerableHelper.ProcessAll(e.OldItems.OfType<IVariableDependentProcessingItem>(), i =>
                {
                    i.OnGetVariable -= OnGetVariable;
                    i.OnGetVariables -= OnGetVariables;

                });
                EnumerableHelper.ProcessAll(e.OldItems.OfType<IVariableInitializerProcessingItem>(), i => { i.OnInitVariables -= OnInitVariables; });

            }

            if (e.NewItems != null)
            {

                EnumerableHelper.ProcessAll(e.NewItems.OfType<IVariableDependentProcessingItem>(), i =>
                {
                    i.OnGetVariable += OnGetVariable;
                    i.OnGetVariables += OnGetVariables;
                });

                EnumerableHelper.ProcessAll(e.NewItems.OfType<IVariableInitializerProcessingItem>(), i =>
                {
                    i.OnInitVariables += OnInitVariables;
                    // InitVariables is queued rather than called here, so any Insert it triggers
                    // in OnInitVariables runs after this notification ends. ObservableCollection
                    // refuses changes made during its own CollectionChanged when more than one
                    // handler is attached.
                    PanelThreadHelper.QueueUserWorkItem(() => PanelThreadHelper.Invoke(i.InitVariables));

                });
            }
        }

        /// <summary>
        /// Returns the first variable across all containers whose Id matches exactly, or null when
        /// none does.
        /// </summary>
        private ProcessingVariable OnGetVariable(IVariableDependentProcessingItem item, string variableId)
        {
            return Variables.FirstOrDefault(v => v.Id == variableId);
        }

        /// <summary>
        /// Flattens every container's variables, in list order, into a new array on each read, so
        /// results reflect the current items.
        /// </summary>
        private ProcessingVariable[] Variables => Items.OfType<IVariablesContainerProcessingItem>().SelectMany(i => i.GetVariables()).ToArray();
    }
}
