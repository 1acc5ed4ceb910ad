using System.Collections.Generic;

namespace Analytic3Core.CheckupCalc
{
    /// <summary>
    /// Класс, представляющий собой словарь свойств веществ из reference.xml, где ключом является название вещества
    /// </summary>
    public class Components : Dictionary<string, Component>
    {
        public Components()
        {
        }
    }

    /// <summary>
    /// Класс, представляющий собой одно из свойств веществ из reference.xml
    /// </summary>
    public class Component
    {
        /// <summary>
        /// Null when the component has no molar mass.
        /// </summary>
        public double? MolarMass { get; set; }
    }
}
