/*
 * Binds named properties of any object, found by reflection, to getter and setter delegates over
 * other data, so values can be pushed either way on demand. PropertyMap<T> holds one binding.
 * ObjectMap groups bindings and applies them all in insertion order. Mapper keeps one ObjectMap
 * per packet and creates it on first lookup. Nothing moves until ToProperty or ToSource is called,
 * and the delegates read the target object at call time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Rennodex.Panel.HPLC.Rennodex.Helpers;

public class PropertyMap<T> : IPropertyMap
{
    #region Init

    /// <summary>
    /// Throws a plain Exception when the target's runtime type has no public property of that name;
    /// the lookup happens once here, not on each transfer.
    /// </summary>
    public PropertyMap(object target, string propertyName, Func<T> sourceGetter, Action<T> sourceSetter)
    {
        _propertyName = propertyName;
        var property = target.GetType().GetProperty(propertyName);
        if (property == null) throw new Exception($"Unknown property name \"{propertyName}\"");
        PropertySetter = v => property.SetValue(target, v);
        // Reading converts the boxed property value to T with Convert.ChangeType, so a property of
        // another numeric type can map to a source of type T. Writing passes the T value to
        // SetValue without that conversion step.
        PropertyGetter = () => (T)Convert.ChangeType(property.GetValue(target), typeof(T));
        SourceSetter = sourceSetter;
        SourceGetter = sourceGetter;
    }

    #endregion

    #region Members

    public Action<T> PropertySetter { get; set; }

    public Func<T> PropertyGetter { get; set; }

    public Action<T> SourceSetter { get; set; }

    public Func<T> SourceGetter { get; set; }

    public void ToSource()
    {
        SourceSetter(PropertyGetter());
    }

    public void ToProperty()
    {
        PropertySetter(SourceGetter());
    }

    private readonly string _propertyName;

    public string PropertyName => _propertyName;

    #endregion
}

internal class ObjectMap
{
    private readonly List<IPropertyMap> _maps = new();

    public void AddMap<T>(object target, string propertyName, Func<T> memberGetter, Action<T> memberSetter)
    {
        _maps.Add(new PropertyMap<T>(target, propertyName, memberGetter, memberSetter));
    }

    public void ToProperty()
    {
        foreach (var m in _maps)
        {
            m.ToProperty();
        }
    }

    public  void ToSource()
    {
        foreach (var m in _maps)
        {
            m.ToSource();
        }
    }

    public List<IPropertyMap> Maps => _maps;
}

internal class Mapper
{
    private readonly Dictionary<IPacket, ObjectMap> _maps = new();

    public ObjectMap this[IPacket key]
    {
        // Reading an absent key creates an empty ObjectMap and stores it, so the getter never
        // returns null and callers can add maps to the result right away.
        get => _maps.TryGetValue(key, out var value) ? value : _maps[key] = new ObjectMap();
        set => _maps[key] = value;
    }

    /// <summary>
    /// Returns the first packet whose maps include a binding with exactly this property name; when
    /// none matches, the result is the default pair, whose Key and Value are null.
    /// </summary>
    public KeyValuePair<IPacket, ObjectMap> this[string propertyName] =>
        _maps.FirstOrDefault(
            m => m.Value.Maps.Any(m1 => m1.PropertyName == propertyName));
}
