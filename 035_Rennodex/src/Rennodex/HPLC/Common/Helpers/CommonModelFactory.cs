/*
 * Builds, at run time, a subclass of CommonContainer whose properties forward to the properties of
 * a tree of source objects. CreateCommonObject first walks the given sources and their nested
 * notifying objects into a flat list of source/prefix pairs. It then emits a type with one object
 * field per source and one forwarding property per writable source property. Finally it
 * instantiates that type, stores each source in its field, and subscribes the container so source
 * changes are re-raised under prefixed names. Each factory owns its own collectible dynamic
 * assembly.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Reflection.Emit;
using Rennodex.Converter.Logger;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.HPLC.Common.Helpers
{
    public class CommonModelFactory
    {
        private readonly string _className;
        private readonly ModuleBuilder _moduleBuilder;

        /// <summary>
        /// Set by CreateCommonType and used by AddDynamicPropertyToType, so CreateCommonType must
        /// run first.
        /// </summary>
        private TypeBuilder _typeBuilder;

        /// <summary>
        /// For a source of type Pump with prefix "Pump" this gives "_source_Pump_Pump".
        /// CommonContainer.OnSourcePropertyChanged recovers the prefix by stripping the first 8
        /// characters and the "_" + type-name suffix.
        /// </summary>
        private static string SourceField(SourceBundle source) => "_source_" + source.Prefix + "_" + source.Source.GetType().Name;

        public CommonModelFactory(string className)
        {
            _className = className;
            var assemblyName = Guid.NewGuid().ToString();

            // RunAndCollect lets the runtime unload the generated assembly once nothing references
            // it. The Guid keeps each factory's assembly name distinct.
            var assemblyBuilder = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName(assemblyName), AssemblyBuilderAccess.RunAndCollect);
            _moduleBuilder = assemblyBuilder.DefineDynamicModule(assemblyName);
        }

        /// <summary>
        /// Walks depth first, adding each item before its children. Only properties of class or
        /// interface type other than string are followed, and null values are skipped.
        /// </summary>
        private void GetSources(IList<SourceBundle> target, IEnumerable<SourceBundle> sources)
        {
            foreach (var sourceItem in sources)
            {
                target.Add(sourceItem);

                foreach (var subSource in sourceItem.Source.GetType().GetProperties().Where(p => (p.PropertyType.IsClass || p.PropertyType.IsInterface) && p.PropertyType != typeof(string)))
                {
                    if (subSource.Name == "Items")
                        continue;
                    
                    // For an enumerable, each INotifyPropertyChanged element gets the letter
                    // (char)(i + 65) in brackets. Prefix "Pump" and property "Heads" with two
                    // elements give "Pump_Heads[A]" and "Pump_Heads[B]".
                    var subEnumerator = subSource.GetValue(sourceItem.Source) as System.Collections.IEnumerable;
                    if (subEnumerator != null)
                    {
                        var subObjects = subEnumerator.OfType<INotifyPropertyChanged>().ToArray();
                        for (var i = 0; i < subObjects.Length; i++)
                        {
                            GetSources(target, new[] { new SourceBundle(subObjects[i], $"{sourceItem.Prefix}_{subSource.Name}[{new string((char)(i + 65), 1)}]") });
                        }
                    }
                    else
                    {
                        var oneValue = subSource.GetValue(sourceItem.Source) as INotifyPropertyChanged;
                        if (oneValue != null)
                            GetSources(target, new[] { new SourceBundle(oneValue, $"{sourceItem.Prefix}_{subSource.Name}") });
                    }
                }
            }
        }

        public CommonContainer CreateCommonObject(IEnumerable<INotifyPropertyChanged> sources)
        {
            var target = new List<SourceBundle>();

            // Top-level sources use their own type name as the prefix.
            GetSources(target, sources.Select(s => new SourceBundle(s, s.GetType().Name)));

            var type = CreateCommonType(typeof(CommonContainer), target);

            var one = Activator.CreateInstance(type) as CommonContainer;
            foreach (var sourceItem in target)
            {
                try
                {
                    
                    // The field is found by the same name that CreateCommonType defined. The
                    // null-conditional skips a source with no such field.
                    type.GetField(SourceField(sourceItem))?.SetValue(one, sourceItem.Source);
                    if (one != null)
                    {
                        // Removing before adding keeps exactly one handler when the same object is
                        // reached through several paths. One call then covers every field holding
                        // it, because OnSourcePropertyChanged loops over them all.
                        sourceItem.Source.PropertyChanged -= one.OnSourcePropertyChanged;
                        sourceItem.Source.PropertyChanged += one.OnSourcePropertyChanged;
                    }
                }
                catch (Exception e)
                {
                    // A failure for one source is logged, and the loop continues with the others.
                    EventsLogger.Error(this, e, "{38926F41-005A-42B7-9086-3D5EF41AE17C}");
                }
            }
            return one;
        }
        
        private class SourceBundle
        {
            public SourceBundle(INotifyPropertyChanged source, string Prefix)
            {
                Source = source;
                this.Prefix = Prefix;
            }

            public INotifyPropertyChanged Source { get; }

            public string Prefix { get; }
        }


        private Type CreateCommonType(Type parentType, IEnumerable<SourceBundle> sources)
        {
            // Without a class name, the type is named after CommonContainer plus a new Guid.
            _typeBuilder = _moduleBuilder.DefineType(_className?? (parentType.Name + Guid.NewGuid().ToString()), TypeAttributes.Public);
            _typeBuilder.SetParent(parentType);

            foreach (var source in sources)
            {
                var sourceFieldBuilder = _typeBuilder.DefineField(SourceField(source), typeof(object), FieldAttributes.Public);
                // Only properties with a public setter get a forwarding property.
                foreach (var property in source.Source.GetType().GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetSetMethod() != null))
                {
                    AddDynamicPropertyToType(source, property, sourceFieldBuilder);
                }
            }

            return _typeBuilder.CreateType();
        }

        private void AddDynamicPropertyToType(SourceBundle source, PropertyInfo dynamicProperty, FieldBuilder sourceFieldBuilder)
        {
            var propertyType = dynamicProperty.PropertyType;
            // Source prefix "Pump" and property Flow give "Pump_Flow", which matches the names
            // OnSourcePropertyChanged raises.
            var publicPropertyName = source.Prefix + "_" + dynamicProperty.Name;
            // In the access-mask bits, Public is 6, Family is 4 and FamANDAssem is 2. OR-ing them
            // still gives 6, so the accessors are public.
            var methodAttributes = MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig | MethodAttributes.Family  | MethodAttributes.FamANDAssem;

            var getMethodInfo = source.Source.GetType().GetMethod("get_" + dynamicProperty.Name);
            var setMethodInfo = source.Source.GetType().GetMethod("set_" + dynamicProperty.Name);

            //  Getter
            var propertyGetBuilder = _typeBuilder.DefineMethod("get_" + publicPropertyName, methodAttributes,
                                                             propertyType, Type.EmptyTypes);
            var getIl = propertyGetBuilder.GetILGenerator();
            // The getter loads this, reads the source field and calls the source's getter on it.
            getIl.Emit(OpCodes.Ldarg_0);
            getIl.Emit(OpCodes.Ldfld, sourceFieldBuilder);
            getIl.EmitCall(OpCodes.Call, getMethodInfo, null);
            getIl.Emit(OpCodes.Ret);

            // Setter
            var propertySetBuilder = _typeBuilder.DefineMethod("set_" + publicPropertyName, methodAttributes,
                                                             null, new[] { propertyType });
            var setIl = propertySetBuilder.GetILGenerator();
            // The setter does the same, then pushes the incoming value before calling the source's
            // setter.
            setIl.Emit(OpCodes.Ldarg_0);
            setIl.Emit(OpCodes.Ldfld, sourceFieldBuilder);
            setIl.Emit(OpCodes.Ldarg_1);
            setIl.EmitCall(OpCodes.Call, setMethodInfo, null);
            setIl.Emit(OpCodes.Ret);

            var propertyBuilder = _typeBuilder.DefineProperty(publicPropertyName, PropertyAttributes.HasDefault, propertyType, null);
            propertyBuilder.SetGetMethod(propertyGetBuilder);
            propertyBuilder.SetSetMethod(propertySetBuilder);

            foreach (var customAttribute in dynamicProperty.GetCustomAttributes())
            {
                var properties = customAttribute.GetType().GetProperties().Where(p => p.Name != "TypeId").Select(p => new KeyValuePair<PropertyInfo, object>(p, p.GetValue(customAttribute))).ToArray();
                // Each attribute is re-created through its parameterless constructor, with every
                // public property except TypeId passed as a named property at its current value.
                var builder = new CustomAttributeBuilder(customAttribute.GetType().GetConstructor(new Type[0]), new object[0], properties.Select(p => p.Key).ToArray(), properties.Select(p => p.Value).ToArray());
                propertyBuilder.SetCustomAttribute(builder);

            }
        }
    }
}
