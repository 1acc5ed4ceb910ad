namespace Rennodex.Analytic31.Combine.Calculations
{
    using System.Collections.Generic;

    /// <summary>
    /// Класс для хранения группы названий и групп отдельных названий группы
    /// </summary>
    public class Gost31371IndividualNamesInGroup
    {
        /// <summary>
        /// Gets or sets имя группы
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// Gets or sets список отдельных названий в группе
        /// </summary>
        public List<string> IndividualNames { get; set; }
    }
}
