/*
 * Holds the injections handed to the calculations and the presets they look up. Project.Add builds
 * an injection with a linear calibration from alternating name and mole-percent arguments. Presets
 * returns stored presets filtered by type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Calculations;

namespace Rennodex.NaturalGas.Example
{
    /// <summary>
    /// The chromatography project the host hands the calculations: injections made here.
    /// </summary>
    public class Project : IProjectProvider
    {
        private readonly InjectionList injections = new InjectionList();

        public InjectionList GetInjections()
        {
            // Callers get a new InjectionList built from the stored one, not the field itself.
            return new InjectionList(injections);
        }

        public void LoadChannels(InjectionList list)
        {
        }

        /// <summary>
        /// A natural-gas injection: component names and mole percent, response = 1000 per percent.
        /// </summary>
        public Injection Add(string identifier, DateTime time, params object[] nameConc)
        {
            // AnalysisNumber counts from 1 in the order injections are added.
            var injection = new Injection
            {
                Identifier = identifier,
                InjectionTime = time,
                AnalysisNumber = injections.Count + 1,
                ProbeNumber = 1,
                Analyst = "Оператор",
                Sample = "Баллон 1",
                SamplingPlace = "Пробоотборник 1",
                SamplingTime = time.Date,
                Volume = 1.0,
                CalGroup = string.Empty,
            };
            // Arguments come in name, value pairs; with an odd count, nameConc[i + 1] runs past
            // the end and an IndexOutOfRangeException is thrown.
            for (int i = 0; i < nameConc.Length; i += 2)
            {
                double c = Convert.ToDouble(nameConc[i + 1]);
                // Response is 1000 times the percent, so 94.95 gives 94950; the linear factors
                // carry the same 1000.
                injection.Components.Add(new Injection.Component
                {
                    Name = (string)nameConc[i],
                    Concentration = c,
                    Response = 1000 * c,
                    Function = Function.Linear,
                    FunctionFactors = new[] { 0, 1000.0, double.NaN, double.NaN },
                });
            }
            injections.Add(injection);
            return injection;
        }
    }

    /// <summary>
    /// Settings presets the host keeps for the calculations.
    /// </summary>
    public class Presets : IPresetProvider
    {
        private readonly List<object> presets = new List<object>();

        public void Add(object preset)
        {
            presets.Add(preset);
        }

        public List<T> GetPresets<T>(params object[] args)
        {
            // Only presets that are of type T are returned, in the order they were added.
            return presets.OfType<T>().ToList();
        }
    }
}
