/*
 * Stores a component's name and group together with the Reference built from them, all set through
 * one validating method.
 */
using System;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
    public class ComponentBase
    {
        public Reference Reference { get; private set; }

        public string Name { get; private set; }

        public string Group { get; private set; }

        public ComponentBase(string name, string group)
        {
            SetNameAndGroup(name, group);
        }

        public void SetNameAndGroup(string name, string group)
        {
            // An empty group is accepted; only an empty or null name, or a null group, is
            // rejected.
            if (String.IsNullOrEmpty(name) || group == null)
            {
                throw new ArgumentException("Нельзя создать компонент с пустым названием");
            }
            // Reference is built first, so if Reference.Instance throws, Name and Group keep their
            // earlier values.
            Reference = Reference.Instance(name, group);
            Name = name;
            Group = group;
        }

        public override string ToString()
        {
            return String.IsNullOrEmpty(Name) ? Group : Name;
        }
    }
}
