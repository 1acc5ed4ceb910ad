/*
 * Keeps pairs of values in step by explicit copying. PropertyMap<T> holds getter and setter
 * delegates for an owner value and a member value, and copies one way on ToMember or ToOwner.
 * ObjectMap groups such maps and copies them all in insertion order, and PropertyMapper hands out
 * one ObjectMap per key object. Nothing copies automatically except the first copy made by AddMap.
 */
using System;
using System.Collections.Generic;

namespace Rennodex.Panel.MelsaNia.Helpers
{
    public class PropertyMap<T> : IPropertyMap
    {
        public Action<T> OwnerSetter { get; set; }

        public Func<T> OwnerGetter { get; set; }

        public Action<T> MemberSetter { get; set; }

        public Func<T> MemberGetter { get; set; }

        public PropertyMap(Action<T> ownerSetter, Func<T> ownerGetter, Action<T> memberSetter, Func<T> memberGetter)
        {
            OwnerSetter = ownerSetter;
            OwnerGetter = ownerGetter;
            MemberSetter = memberSetter;
            MemberGetter = memberGetter;
        }

        public void ToMember()
        {
            MemberSetter(OwnerGetter());
        }

        public void ToOwner()
        {
            OwnerSetter(MemberGetter());
        }
    }

    public class ObjectMap : IPropertyMap
    {
        private readonly List<IPropertyMap> _maps = new List<IPropertyMap>();

        /// <summary>
        /// Takes getters before setters, unlike the PropertyMap constructor. It copies member to
        /// owner right away, so the owner starts from the member's current value.
        /// </summary>
        public void AddMap<T>(Func<T> ownerGetter, Action<T> ownerSetter, Func<T> memberGetter, Action<T> memberSetter)
        {
            var map = new PropertyMap<T>(ownerSetter, ownerGetter, memberSetter, memberGetter);
            _maps.Add(map);
            map.ToOwner();
        }

        public void ToMember()
        {
            foreach (var map in _maps)
            {
                map.ToMember();

            }
        }

        public void ToOwner()
        {
            foreach (var map in _maps)
            {
                map.ToOwner();
            }
        }
    }

    public class PropertyMapper
    {
        private readonly Dictionary<object, ObjectMap> _maps = new Dictionary<object, ObjectMap>();

        public ObjectMap this[object key]
        {
            get
            {
                // Reading an unknown key creates and stores an empty ObjectMap, so the getter
                // never returns null. Keys use the key object's default equality.
                return _maps.TryGetValue(key, out var map) ? map : _maps[key] = new ObjectMap();
            }
            set
            {
                _maps[key] = value;
            }
        }
    }
}
