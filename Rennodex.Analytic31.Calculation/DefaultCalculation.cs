using System.Collections.Generic;
using System.Linq;
using Rennodex.Analytic31.Calculation.Classes;
using Rennodex.Analytic31.DataProcess;
using Rennodex.Chromatogram.Model;

namespace Rennodex.Analytic31.Calculation
{
    /// <summary>How many calculations a settings object serves.</summary>
    public enum SettingsType
    {
        /// <summary>One calculation over the chromatograms of its groups.</summary>
        OneCalc
    }

    /// <summary>What the data system hands a calculation: the chromatograms of the project chosen for it.</summary>
    public class CalculationObject
    {
        public List<Chromatogram.Model.Chromatogram> Chromatograms { get; set; } = new List<Chromatogram.Model.Chromatogram>();
    }

    /// <summary>Settings of a calculation: its chromatogram groups (one per value of the calculation's group enum).</summary>
    public abstract class BaseSettings : SelectionInfo
    {
        public abstract SettingsType SettingsType { get; }

        /// <summary>Id of the calculation the settings belong to.</summary>
        public abstract string IdCalculation { get; }

        /// <summary>Makes one chromatogram group per value, named by toText.</summary>
        protected void Init(System.Func<object, string> toText, System.Array values)
        {
            GroupsInfo = values.Cast<object>().Select(v => new GroupInfo { Key = v, Name = toText(v) }).ToList();
        }
    }

    /// <summary>A calculation extension of the data system.</summary>
    public abstract class DefaultCalculation
    {
        public abstract string Id { get; }
        public abstract string Name { get; }
        public abstract string Icon { get; }

        /// <summary>The calculation's result (e.g. a chromatogram package).</summary>
        public object Result { get; protected set; }

        /// <summary>What the report is built from.</summary>
        public object ReportResult { get; protected set; }

        public abstract BaseSettings GetSettings();

        public abstract void Calculate(CalculationObject param);

        /// <summary>
        /// The chromatograms of param that the groups name, group by group in the groups' order (a chromatogram
        /// named by two groups comes once, at its first place).
        /// </summary>
        protected ChromatogramsInfo LoadChromatograms(CalculationObject param, IEnumerable<GroupInfo> groupsInfo, LoadOptions options)
        {
            var result = new ChromatogramsInfo();
            foreach (var group in groupsInfo)
            {
                foreach (var id in group.ChromatogramIds)
                {
                    var chromatogram = param.Chromatograms.FirstOrDefault(c => c.Id == id);
                    if (chromatogram != null && !result.Chromatograms.Contains(chromatogram)) result.Chromatograms.Add(chromatogram);
                }
            }
            return result;
        }
    }
}
