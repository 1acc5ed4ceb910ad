/*
 * Contract naming a property, with ToSource and ToProperty transfer steps.
 */
namespace Rennodex.Panel.HPLC.Rennodex.Helpers
{
    interface IPropertyMap
    {
        void ToSource();
        void ToProperty();
        string PropertyName { get; }
    }
}
