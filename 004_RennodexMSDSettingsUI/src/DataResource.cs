using System;
using System.ComponentModel;
using System.Windows;

namespace Rennodex.MSD.Settings.UI
{
    /// <summary>
    /// A freezable object whose bound property is surfaced
    /// as a dependency property so it can be used as the
    /// target of data bindings.
    /// </summary>
    [Localizable(false)]
    public class DataResource : Freezable
    {
        /// <summary>
        /// The DependencyProperty object that represents
        /// the BindingTarget property.
        /// </summary>
        public static readonly DependencyProperty BindingTargetProperty =
            DependencyProperty.Register("BindingTarget", typeof(Object),
            typeof(DataResource), new UIPropertyMetadata(null));

        /// <summary>
        /// The object from which the resource should be 
        /// retrieved. This property is a dependency property and 
        /// can be the target of a binding.
        /// </summary>
        public Object BindingTarget
        {
            // The value lives in a dependency property, so a binding set on BindingTarget in XAML
            // supplies it even while the object sits in resources.
            get { return GetValue(BindingTargetProperty); }
            set { SetValue(BindingTargetProperty, value); }
        }

        #region Freezable overrides

        /// <summary>
        /// When implemented in a derived class, creates a new 
        /// instance of the System.Windows.Freezable derived class.
        /// </summary>
        /// <returns>The new instance.</returns>
        protected override Freezable CreateInstanceCore()
        {
            // Creating from GetType() keeps the runtime type, so a clone of a derived resource has
            // the same type.
            return (Freezable)Activator.CreateInstance(GetType());
        }

        /// <summary>
        /// Makes the instance a clone of the specified freezable object.
        /// </summary>
        /// <param name="sourceFreezable">The original instance of the DataResource
        /// class to copy from.</param>
        protected sealed override void CloneCore(Freezable sourceFreezable)
        {
            // Only the base copying of property values runs, and the override is sealed so
            // subclasses cannot add their own.
            base.CloneCore(sourceFreezable);
        }
        #endregion
    }
}
