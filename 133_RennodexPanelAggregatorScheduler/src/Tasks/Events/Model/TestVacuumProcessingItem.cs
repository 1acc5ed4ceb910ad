/*
 * Checks that two pressure variables held in the item's section differ by less than a normative
 * value. Variable values come through OnGetVariable, which ProcessingSection handles.
 * InitVariables offers the two variables Pressure1 and Pressure2 through OnInitVariables and
 * points this item at them. The absolute difference is kept in Delta, so the last measured gap
 * stays visible and is saved with the item.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.ParamsHostInstrument;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Events.Model
{
    public class TestVacuumProcessingItem : ProcessingItem, IVariableDependentProcessingItem, IVariableInitializerProcessingItem
    {
        public override string Id => "TestVacuumProcessingItem";
        public override string Name => "TestVacuumProcessingItem";

        public const string Pressure1VariableIdPropertyName = "Pressure1VariableId";
        private string _pressure1VariableId;

        [XmlAttribute]
        public string Pressure1VariableId
        {
            get { return _pressure1VariableId; }
            set { SetProperty(ref _pressure1VariableId, value); }
        }

        public const string Pressure2VariableIdPropertyName = "Pressure2VariableId";
        private string _pressure2VariableId;

        [XmlAttribute]
        public string Pressure2VariableId
        {
            get { return _pressure2VariableId; }
            set { SetProperty(ref _pressure2VariableId, value); }
        }

        public const string DeltaPropertyName = "Delta";
        private double _delta;

        [XmlAttribute]
        public double Delta
        {
            get { return _delta; }
            set { SetProperty(ref _delta, value); }
        }

        public const string DeltaNormativePropertyName = "DeltaNormative";
        private double _deltaNormative = 0.1d;

        [XmlAttribute]
        public double DeltaNormative
        {
            get { return _deltaNormative; }
            set { SetProperty(ref _deltaNormative, value); }
        }

        protected override ProcessingResult DoWork()
        {
            // With no handler subscribed, as when the item is outside any section, both lookups
            // give null and the check returns an Error result.
            var p1 = OnGetVariable?.Invoke(this, Pressure1VariableId);
            var p2 = OnGetVariable?.Invoke(this, Pressure2VariableId);
            if (p1 == null || p2 == null)
            {
                return new ProcessingResult(this, ProcessingStatus.Error, "Не заданы переменные");
            }

            // Example: Pressure1 at 1.05 and Pressure2 at 1.00 give a Delta of about 0.05. That is
            // below the default DeltaNormative of 0.1, so the check succeeds.
            Delta = Math.Abs(p1.Value - p2.Value);

            // The test is a negated less-than, so a Delta equal to DeltaNormative, or a NaN Delta,
            // also counts as an error.
            if (!(Delta < DeltaNormative)) return new ProcessingResult(this, ProcessingStatus.Error, $"Разность давлений за пределами нормы {Delta} > {DeltaNormative}");

            return new ProcessingResult(this, ProcessingStatus.Succided, $"Разность давлений в норме {Delta} < {DeltaNormative}");

        }

        public override ProcessingItem CreateInstance()
        {
            return new TestVacuumProcessingItem();
        }





        /// <summary>
        /// When several handlers are attached, this Func event returns only the last handler's
        /// result.
        /// </summary>
        public event Func<IVariableDependentProcessingItem, string, ProcessingVariable> OnGetVariable;
        public event Func<IVariableDependentProcessingItem, IEnumerable<ProcessingVariable>> OnGetVariables;

        public IEnumerable<ProcessingVariable> Variables => OnGetVariables?.Invoke(this);

        public const string Pressure1Id = "Pressure1";
        public const string Pressure2Id = "Pressure2";
        public event Action<IEnumerable<ProcessingVariable>> OnInitVariables;

        /// <summary>
        /// Sets the two variable ids to Pressure1 and Pressure2, replacing any ids set earlier,
        /// then offers both variables with value 0. The section skips any variable whose Id it
        /// already holds.
        /// </summary>
        public void InitVariables()
        {
            var p1 = new ProcessingVariable() { Id = Pressure1Id, Description = $"TestVacuumProcessingItem_InitVariables_Pressure1" };
            var p2 = new ProcessingVariable() { Id = Pressure2Id, Description = $"TestVacuumProcessingItem_InitVariables_Pressure2" };
            Pressure1VariableId = Pressure1Id;
            Pressure2VariableId = Pressure2Id;
            OnInitVariables?.Invoke(new[] { p1, p2 });
        }
    }
}
