using System;
using System.Drawing;
using Rennodex.IO.ProjectAccess;

namespace Rennodex.NaturalGas.Calculations
{
    /// <summary>
    /// What the host shows and needs of a calculation: names, icon, menu order, how many injections
    /// it takes, which it accepts, its settings type and the presenter that edits them.
    /// </summary>
    public class CalculationDescription
    {
        public string Name { get; private set; }
        public string ShortName { get; private set; }
        public string Token { get; private set; }
        public Image Icon { get; private set; }
        public int Order { get; private set; }
        /// <summary>
        /// Injections taken from the start injection in batch mode.
        /// </summary>
        public int Count { get; private set; }
        /// <summary>
        /// Injections the calculation accepts; null accepts all.
        /// </summary>
        public Predicate<Injection> Filter { get; private set; }
        public Type OptionsType { get; private set; }
        public Type PresenterType { get; private set; }

        public CalculationDescription(string name, string shortName, string token, Image icon, int order, int count,
            Predicate<Injection> filter, Type optionsType, Type presenterType)
        {
            Name = name;
            ShortName = shortName;
            Token = token;
            Icon = icon;
            Order = order;
            Count = count;
            Filter = filter;
            OptionsType = optionsType;
            PresenterType = presenterType;
        }
    }
}
