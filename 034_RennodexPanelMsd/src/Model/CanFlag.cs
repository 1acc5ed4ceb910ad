/*
 * Boolean views onto bits of a CAN parameter's 32-bit Data word. Each flag reads and writes that
 * word through getter and setter delegates. The owning CanFlagsParam1B or CanFlagsParam2B builds
 * these delegates around its own Data, so all flags of one parameter share one word. When the word
 * changes, the parameter's DataChanged calls Update on each flag, which raises a Value change so
 * bound views refresh. The 1B form uses one bit; the 2B form uses a pair of on and off bits.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.Common.Helpers;
using NotifyPropertyChanged = Rennodex.Panel.Common.Helpers.NotifyPropertyChanged;

namespace Rennodex.Panel.MSD.Model
{
    public class CanFlag2B : NotifyPropertyChanged, ICanFlag
    {
        public static string ValuePropertyName = "Value";
        public static string UintValuePropertyName = "UintValue";

        private readonly Func<uint> _valueGetter;
        private readonly Action<uint> _valueSetter;
        public string Name { get; set; }
        public Bits OnBit { get; set; }
        public Bits OffBit { get; set; }

        public CanFlag2B(Func<uint> valueGetter, Action<uint> valueSetter)
        {
            _valueGetter = valueGetter;
            _valueSetter = valueSetter;
        }
        public bool Value
        {
            // True only when OnBit is set and OffBit is clear; for example, OnBit 0x1, OffBit 0x2
            // and word 0x3 give false.
            get => (UintValue & (uint)OnBit) > 0 && (UintValue & (uint)OffBit) == 0;
            set {
                // Each compound assignment goes through UintValue's setter, so the owner's Data is
                // written twice and every sibling flag is told to update each time. With the bits
                // above and a word of 0, true leaves 0x1; false then gives 0x3 and finally 0x2.
                if (value)
                {
                    UintValue |= (uint) OnBit;
                    UintValue &= ~(uint)OffBit;
                }
                else
                {
                    UintValue |= (uint)OffBit;
                    UintValue &= ~(uint)OnBit;
                }
                RaisePropertyChanged(ValuePropertyName);
            }
        }
        public string Description { get; set; }
        public uint UintValue
        {
            get => _valueGetter();
            set
            {
                _valueSetter(value);
                RaisePropertyChanged(UintValuePropertyName);
            }
        }

        public void Update()
        {
            RaisePropertyChanged(ValuePropertyName);
        }
    }
    
    class CanFlagsParam2B : CanParam
    {
        public List<CanFlag2B> Flags { get; } = new List<CanFlag2B>();
        /// <summary>
        /// Wires the new flag to this parameter's Data, so its reads and writes go straight to the
        /// shared word.
        /// </summary>
        public void AddFlag(string name, string description, Bits onBit, Bits offBit)
        {
            Flags.Add(new CanFlag2B(
                () => Data,
                u => Data = u)
            {
                Name = name,
                Description = description,
                OnBit = onBit,
                OffBit = offBit
            });
        }

        /// <summary>
        /// The passed value is ignored; each flag re-reads the word through its getter.
        /// </summary>
        protected override void DataChanged(uint data)
        {
            foreach (var flag in Flags)
            {
                flag.Update();
            }
        }
    }
    
    class CanFlag1B : NotifyPropertyChanged, ICanFlag
    {
        public static string ValuePropertyName = "Value";
        public static string UintValuePropertyName = "UintValue";

        private readonly Func<uint> _valueGetter;
        private readonly Action<uint> _valueSetter;
        public string Name { get; set; }
        public Bits Bit { get; set; }

        public CanFlag1B(Func<uint> valueGetter, Action<uint> valueSetter)
        {
            _valueGetter = valueGetter;
            _valueSetter = valueSetter;
        }
        public bool Value
        {
            // For example, Bit 0x4 with word 0x5 gives true, and with word 0x3 gives false.
            get => (UintValue & (uint)Bit) != 0;
            set {
                if (value)
                {
                    UintValue |= (uint) Bit;
                }
                else
                {
                    // Clears only Bit, leaving the other flags' bits in the shared word as they
                    // were.
                    UintValue &= ~(uint)Bit;
                }
                RaisePropertyChanged(ValuePropertyName);
            }
        }
        public string Description { get; set; }
        public uint UintValue
        {
            get => _valueGetter();
            set
            {
                _valueSetter(value);
                RaisePropertyChanged(UintValuePropertyName);
            }
        }
        public void Update()
        {
            RaisePropertyChanged(ValuePropertyName);
        }
    }
    
    class CanFlagsParam1B : CanParam
    {
        public List<CanFlag1B> Flags { get; } = new List<CanFlag1B>();
        public void AddFlag(string name, string description, Bits bit)
        {
            Flags.Add(new CanFlag1B(
                () => Data,
                u => Data = u)
            {
                Name = name,
                Description = description,
                Bit = bit
            });
        }
        protected override void DataChanged(uint data)
        {
            foreach (var flag in Flags)
            {
                flag.Update();
            }
        }
    }
}
