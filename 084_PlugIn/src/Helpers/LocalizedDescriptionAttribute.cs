using System;
using System.ComponentModel;
using System.Resources;

namespace PlugIn.Helpers
{
    /// <summary>
    /// Description of an enum member taken from a resource class by key, so the text shown
    /// follows the resources' culture.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        private readonly ResourceManager _resourceManager;
        private readonly string _resourceKey;

        public LocalizedDescriptionAttribute(string resourceKey, Type resourceType)
        {
            _resourceManager = new ResourceManager(resourceType);
            _resourceKey = resourceKey;
        }

        public override string Description
        {
            get
            {
                var description = _resourceManager.GetString(_resourceKey);
                return string.IsNullOrEmpty(description) ? _resourceKey : description;
            }
        }
    }
}
