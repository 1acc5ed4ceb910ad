/*
 * Enum converter that shows enum values as resource strings. The key is built from the enum type
 * name and value, so value Red of enum Color looks up "Color_Red"; a missing or empty entry falls
 * back to normal enum conversion.
 */
using Rennodex.Panel.Aggregator.Scheduler.Properties;


namespace Rennodex.Panel.Aggregator.Scheduler.Helpers
{
  using System;
  using System.ComponentModel;
  using System.Diagnostics.CodeAnalysis;
  using System.Globalization;

  internal class ResourceEnumConverter(Type type) : EnumConverter(type)
  {
    public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type? destinationType)
    {
      string name = string.Empty;
      if (value is Enum && destinationType == typeof(string))
      {
        name = Properties.Resources.ResourceManager.GetString($"{value.GetType().Name}_{value}") ?? string.Empty;
      }

      return !string.IsNullOrEmpty(name) ? name : base.ConvertTo(context, culture, value, destinationType);
    }
  }
}
