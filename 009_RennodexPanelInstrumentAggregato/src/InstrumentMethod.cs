/*
 * Named methods: each InstrumentMethod holds a name, its method items and the ids of linked
 * channels, and raises change notifications through its base class when those properties are
 * replaced. InstrumentMethods is an observable list of them, looked up by name.
 */
using Rennodex.Panel.Common.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Rennodex.Panel.Instrument.Aggregator
{
    public class InstrumentMethods : ObservableCollection<InstrumentMethod>
    {
        public InstrumentMethod this[string name]
        {
            get
            {
                // Returns the first method with that exact, case-sensitive name, or null.
                return this.FirstOrDefault(m => m.Name == name);
            }
            set
            {
                // Setting removes the first match and appends the value at the end, so the order
                // changes. With no match it just adds the value, and the value's own Name is not
                // checked against the key.
                var method = this[name];
                if (method != null)
                {
                    Remove(method);
                }
                
                Add(value);
            }
        }
    }

    [Serializable]
    public class InstrumentMethod : NotifyPropertyChanged
    {
        public static string NamePropertyName = nameof(Name);
        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value, NamePropertyName);
        }

        public static string ItemsPropertyName = nameof(Items);
        private ObservableCollection<MethodItem> _items = new ObservableCollection<MethodItem>();
        public ObservableCollection<MethodItem> Items
        {
            get
            {
                return _items;
            }

            set
            {
                SetProperty(ref _items, value, ItemsPropertyName);
            }
        }

        public const string ChannelsPropertyName = nameof(Channels);

        /// <summary>
        /// Список идентификаторов каналов, с которыми связан метод.
        /// </summary>
        private List<string> _channels = new List<string>();
        /// <summary>
        /// Only assigning a new list raises a notification. Adding to or removing from the list
        /// raises nothing, unlike Items, whose collection raises its own events.
        /// </summary>
        public List<string> Channels
        {
            get
            {
                return _channels;
            }

            set
            {
                SetProperty(ref _channels, value, ChannelsPropertyName);
            }
        }
    }
}
