using System;

namespace Rennodex.NaturalGas.UI.Design
{
    /// <summary>
    /// Place of a property inside its category of the property grid (SortableTypeConverter).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {
        public int Order { get; private set; }

        public PropertyOrderAttribute(int order)
        {
            Order = order;
        }
    }

    /// <summary>
    /// Category of a settings presenter shown expanded in the property grid.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ExpandedCategoryAttribute : Attribute
    {
        public string Category { get; private set; }

        public ExpandedCategoryAttribute(string category)
        {
            Category = category;
        }
    }
}
