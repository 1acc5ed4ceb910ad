/*
 * Holds a section's variables as an XML-serialized list, hands them to the section and accepts new
 * ones. Running the item only reports the Ids it holds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Events.Model
{
    public class SetVariablesProcessingItem : ProcessingItem, IVariablesContainerProcessingItem
    {
        public override string Id => "SetVariablesProcessingItem";
        public override string Name => "SetVariablesProcessingItem";

        private ObservableCollection<ProcessingVariable> _variables = new ObservableCollection<ProcessingVariable>();
        public const string VariablesPropertyName = "Variables";

        [XmlArray]
        [XmlArrayItem(typeof(ProcessingVariable))]
        public ObservableCollection<ProcessingVariable> Variables
        {
            get { return _variables; }
            set { SetProperty(ref _variables, value); }
        }

        protected override ProcessingResult DoWork()
        {
            // The Ids are joined with commas, so an item holding Pressure1 and Pressure2 lists
            // them as "Pressure1, Pressure2".
            return new ProcessingResult(this, ProcessingStatus.Succided, "Имеем на борту переменные " + String.Join(", ", Variables.Select(v => v.Id)));
        }

        public override ProcessingItem CreateInstance()
        {
            return new SetVariablesProcessingItem();
        }

        public IEnumerable<ProcessingVariable> GetVariables()
        {
            return Variables;
        }

        /// <summary>
        /// Appends without checking Ids. ProcessingSection.OnInitVariables filters out duplicate
        /// Ids before calling this, so any other caller needs to do the same to keep Ids unique.
        /// </summary>
        public void AddVariables(params ProcessingVariable[] variables)
        {
            foreach (var variable in variables)
            {
                Variables.Add(variable);
            }
        }
    }
}
