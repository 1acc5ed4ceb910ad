using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Rennodex.Analytic31.Combine.Base
{
    /// <summary>Settings of a combined calculation: the calculations it runs, each with its parameters.</summary>
    public class CombineSettings
    {
        public List<CalculationSettings> Calculations { get; set; } = new List<CalculationSettings>();
    }

    /// <summary>One calculation of the combine: the module (Id), the name it is shown under and its parameters.</summary>
    public class CalculationSettings
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int Version { get; set; }
        public bool IsActive { get; set; }
        public bool IsEnabled { get; set; }
        public ObservableCollection<Parameter> Parameters { get; set; } = new ObservableCollection<Parameter>();
    }

    /// <summary>A named setting of a calculation.</summary>
    public class Parameter
    {
        public string Name { get; set; }
        public object Value { get; set; }
        /// <summary>The values offered for choice.</summary>
        public List<string> Values { get; set; }
        /// <summary>Set for settings the user may not change.</summary>
        public bool IsLock { get; set; }
    }

    public static class ParameterExtension
    {
        /// <summary>The value of the parameter named name converted to T; defaultValue when absent or not convertible.</summary>
        public static T GetValueOrDefault<T>(this IEnumerable<Parameter> parameters, string name, T defaultValue)
        {
            var parameter = parameters == null ? null : parameters.FirstOrDefault(p => p.Name == name);
            if (parameter == null || parameter.Value == null) return defaultValue;
            if (parameter.Value is T) return (T)parameter.Value;
            try
            {
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (type.IsEnum) return (T)Enum.Parse(type, parameter.Value.ToString());
                return (T)Convert.ChangeType(parameter.Value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
