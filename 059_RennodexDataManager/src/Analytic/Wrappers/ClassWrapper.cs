/*
 * Wraps an object's reflected properties as child wrappers keyed by their Path. When the object
 * carries an id, that id becomes a bracketed path id and a visual-name suffix.
 */
using System.Linq;
using Analytic4.Model;
using Rennodex.Panel.Plugin.Common;
using System.ComponentModel;

namespace Rennodex.DataManager.Analytic.Wrappers
{
    public class ClassWrapper : WrapperBase
    {
        /// <summary>
        /// Field initializers run before the base constructor, so this dictionary exists even if
        /// Initialize is called during base construction.
        /// </summary>
        private readonly PropertiesDictionary _properties = new PropertiesDictionary("Properties");

        public ClassWrapper(WrapperBase parent, string name, object owner)
            : base(parent, name, owner)
        {
        }

        /// <summary>
        /// Goes through the object's TypeDescriptor, so custom type descriptors are honoured. Each
        /// property that passes PropertyFilter.Allow gets a wrapper from WrapperFactory, and
        /// property wrappers also take their read-only flag from the filter.
        /// </summary>
        protected override void Initialize(object owner)
        {
            var descriptor = TypeDescriptor.GetProvider(owner).GetTypeDescriptor(owner);
            if (descriptor == null)
                return;
            
            var properties = descriptor.GetProperties().Cast<PropertyDescriptor>()
                .Where(property => PropertyFilter.Allow(property, owner));

            foreach (var propertyDescriptor in properties)
            {
                var wrapper = WrapperFactory.CreateWrapper(this, propertyDescriptor);
                if (wrapper is PropertyWrapper propertyWrapper)
                    propertyWrapper.IsReadOnly = PropertyFilter.IsReadOnly(propertyDescriptor);
                _properties.Add(wrapper.Path, wrapper);
            }
        }

        public PropertiesDictionary Properties => _properties;

        protected override string GetVisualName()
        {
            if (this.Owner is IIdItem idItem)
                return base.GetVisualName() + $" [{idItem.id}]";

            if (this.Owner is IPluginMetadata pluginMetadata)
                return base.GetVisualName() + $" [{pluginMetadata.Id}]";

            return base.GetVisualName();
        }

        protected override string GetPathId()
        {
            // Inside an enumerable, Name already carries the item's name or index, so it wins over
            // the owner's own id.
            if (this.Parent is EnumerableWrapper)
                return $"[{Name}]";

            if (this.Owner is IIdItem idItem)
                return $"[{idItem.id}]";

            if (this.Owner is IPluginMetadata pluginMetadata)
                return $"[{pluginMetadata.Id}]";

            return base.GetPathId();
        }
    }
}
