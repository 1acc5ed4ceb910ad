/*
 * Holds one protocol command as three parts (device, parameter and data) that CommandSerializer
 * fills when reading and writes out in that same order; Commands is just a list of them. The
 * property setters replace null with a fresh empty object, so after construction every part is
 * non-null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Panel.CommonPM3
{
    [Serializable]
    public class Device
    {
        public string Id { get; set; }

        public int Number { get; set; }

        public override string ToString() => String.Concat(Id, Number);
    }

    [Serializable]
    public class Param
    {
        public string Id { get; set; }

        public ParamType Type { get; set; }

        /// <summary>
        /// Sample prints as a word and any other kind as its character; for example, Id "Temp" with
        /// Config gives "Temp=".
        /// </summary>
        public override string ToString() => Id + (Type == ParamType.Sample ? " Sample" : Convert.ToChar(Type).ToString());
    }

    [Serializable]
    public class Data
    {
        private List<object> _items = null;

        public DataType Type { get; set; }

        public List<object> Items
        {
            get => _items;
            // Null becomes an empty list, so Items and Item never need a null check.
            set => _items = value ?? new List<object>();
        }

        public object Item
        {
            get => _items.Count > 0 ? _items[0] : null;
            // Overwrites the first value, or appends it to an empty list, so afterwards the list
            // holds at least one item.
            set
            {
                if (_items.Count > 0)
                {
                    _items[0] = value;
                }
                else
                {
                    _items.Add(value);
                }
            }
        }

        public Data()
        {
            Items = null;
        }

        /// <summary>
        /// For FloatAsString with values 1.5 and 2 this gives "f [2] 1.5;2".
        /// </summary>
        public override string ToString() => $"{Convert.ToChar(Type)} [{Items.Count}] {String.Join(";", Items)}";
    }

    [Serializable]
    public class Command
    {
        private Device _device = null;
        private Param _param = null;
        private Data _data = null;
        /// <summary>
        /// ReadCommands sets this on commands accepted after a broken part of their frame; it is
        /// not kept when the object is serialized.
        /// </summary>
        [NonSerialized] private bool _afterRecovery = false;

        public Command()
        {
            Device = null;
            Param = null;
            Data = null;
        }

        public Device Device
        {
            get => _device;
            set => _device = value ?? new Device();
        }

        public Param Param
        {
            get => _param;
            set => _param = value ?? new Param();
        }

        public Data Data
        {
            get => _data;
            set => _data = value ?? new Data();
        }

        public bool AfterRecovery
        {
            get => _afterRecovery;
            set => _afterRecovery = value;
        }

        public override string ToString() => String.Join(" ", Device.ToString(), Param.ToString(), Data.ToString());
    }

    [Serializable]
    public class Commands : List<Command>
    {
    }
}
