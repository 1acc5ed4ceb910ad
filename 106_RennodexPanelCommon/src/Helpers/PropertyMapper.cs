using System;
using System.Collections.Generic;

namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// Links one owner value and one member value through delegates, so either side can be copied
    /// onto the other.
    /// </summary>
    public class PropertyMap<T> : IPropertyMap
    {
        private readonly Action<T> _ownerSetter;
        private readonly Func<T> _ownerGetter;
        private readonly Action<T> _memberSetter;
        private readonly Func<T> _memberGetter;

        public PropertyMap(Action<T> ownerSetter, Func<T> ownerGetter, Action<T> memberSetter, Func<T> memberGetter)
        {
            _ownerSetter = ownerSetter;
            _ownerGetter = ownerGetter;
            _memberSetter = memberSetter;
            _memberGetter = memberGetter;
        }

        public void ToMember()
        {
            _memberSetter(_ownerGetter());
        }

        public void ToOwner()
        {
            _ownerSetter(_memberGetter());
        }
    }

    /// <summary>
    /// The maps of one member object (a packet) to its owner (a model).
    /// </summary>
    public class ObjectMap : IPropertyMap
    {
        private readonly List<IPropertyMap> _maps = new List<IPropertyMap>();

        /// <summary>
        /// Adding a map copies the member's current value onto the owner at once. Returns this map, so
        /// that maps can be added one after another.
        /// </summary>
        public ObjectMap AddMap<T>(Action<T> ownerSetter, Func<T> ownerGetter, Action<T> memberSetter, Func<T> memberGetter)
        {
            var map = new PropertyMap<T>(ownerSetter, ownerGetter, memberSetter, memberGetter);
            _maps.Add(map);
            map.ToOwner();
            return this;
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

    /// <summary>
    /// Object maps by member object; reading a member with no map yet gives a new empty one.
    /// </summary>
    public class PropertyMapper
    {
        private readonly Dictionary<object, ObjectMap> _maps = new Dictionary<object, ObjectMap>();

        public ObjectMap this[object member]
        {
            get => _maps.TryGetValue(member, out var map) ? map : _maps[member] = new ObjectMap();
            set => _maps[member] = value;
        }
    }
}
