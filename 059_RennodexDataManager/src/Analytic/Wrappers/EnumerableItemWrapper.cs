/*
 * Wraps a single item of type T as a Value plus display text, both fixed at initialization.
 */
namespace Rennodex.DataManager.Analytic.Wrappers
{
    public class EnumerableItemWrapper<T> : WrapperBase, IPropertyWrapper
    {
        public EnumerableItemWrapper(
            WrapperBase parent,
            string name,
            object owner)
            : base(parent, name, owner)
        {
        }

        public object Value { get; set; }
        public string VisualValue { get; set; }

        protected override void Initialize(object owner)
        {
            // The cast throws when owner is not a T. VisualValue is not recomputed if Value is
            // later reassigned.
            this.Value = (T) owner;
            this.VisualValue = owner.ToString();
        }
    }
}
