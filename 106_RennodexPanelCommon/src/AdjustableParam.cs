/*
 * Param whose six value slots can each be redirected to a pair of delegates. Each property reads
 * through its getter when one is set, and otherwise through the base Param. It writes through its
 * setter when one is set, raising the property-changed notice itself, and otherwise through the
 * base setter. Getter and setter are checked separately, so either half can be redirected alone.
 */
using System;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// Param whose values can be read and written through delegates, so a value can live in a
    /// model property or in the system rather than in the param. Without a delegate the value is
    /// kept in the param as usual.
    /// </summary>
    [Serializable]
    public class AdjustableParam : Param
    {
        /// <summary>
        /// The three constructors only forward to Param, and the delegates start null, so a new
        /// AdjustableParam behaves like a plain Param.
        /// </summary>
        public AdjustableParam(string deviceId, int deviceNumber, string paramId, ParamInfo info, IInstrument owner)
            : base(deviceId, deviceNumber, paramId, info, owner)
        {
        }

        public AdjustableParam(string deviceId, int deviceNumber, string paramId, ParamInfo info)
            : base(deviceId, deviceNumber, paramId, info)
        {
        }

        public AdjustableParam(string deviceId, int deviceNumber, string paramId, ParamInfos infos, IInstrument owner)
            : base(deviceId, deviceNumber, paramId, infos, owner)
        {
        }

        /// <summary>
        /// NonSerialized on the backing fields leaves all twelve delegates out of serialization; a
        /// deserialized param has none of them and stores every value in the base Param until they
        /// are assigned again.
        /// </summary>
        [field: NonSerialized] public Func<object> MeasuredGetter { get; set; }
        [field: NonSerialized] public Action<object> MeasuredSetter { get; set; }
        [field: NonSerialized] public Func<object> ControlledGetter { get; set; }
        [field: NonSerialized] public Action<object> ControlledSetter { get; set; }
        [field: NonSerialized] public Func<object> AssignedGetter { get; set; }
        [field: NonSerialized] public Action<object> AssignedSetter { get; set; }
        [field: NonSerialized] public Func<object> AllowableGetter { get; set; }
        [field: NonSerialized] public Action<object> AllowableSetter { get; set; }
        [field: NonSerialized] public Func<bool> WrongGetter { get; set; }
        [field: NonSerialized] public Action<bool> WrongSetter { get; set; }
        [field: NonSerialized] public Func<int> CounterGetter { get; set; }
        [field: NonSerialized] public Action<int> CounterSetter { get; set; }

        public override object Measured
        {
            // Only the getter is checked here: with a MeasuredGetter but no MeasuredSetter, a
            // write lands in base.Measured while reads still come from the getter, so the written
            // value is not read back.
            get => MeasuredGetter != null ? MeasuredGetter() : base.Measured;
            set
            {
                if (MeasuredSetter == null)
                {
                    base.Measured = value;
                    return;
                }
                // The setter owns the value; the change is announced once it has it.
                MeasuredSetter(value);
                // Raised on every delegated write, with no comparison against the old value.
                NotifyParamPropertyChanged(nameof(Measured));
            }
        }

        public override object Controlled
        {
            get => ControlledGetter != null ? ControlledGetter() : base.Controlled;
            set
            {
                if (ControlledSetter == null)
                {
                    base.Controlled = value;
                    return;
                }
                // As with Measured, the notice is raised only after the delegate has run.
                ControlledSetter(value);
                NotifyParamPropertyChanged(nameof(Controlled));
            }
        }

        public override object Assigned
        {
            get => AssignedGetter != null ? AssignedGetter() : base.Assigned;
            set
            {
                if (AssignedSetter == null)
                {
                    base.Assigned = value;
                    return;
                }
                AssignedSetter(value);
                NotifyParamPropertyChanged(nameof(Assigned));
            }
        }

        public override object AllowableValue
        {
            get => AllowableGetter != null ? AllowableGetter() : base.AllowableValue;
            set
            {
                if (AllowableSetter == null)
                {
                    base.AllowableValue = value;
                    return;
                }
                AllowableSetter(value);
                NotifyParamPropertyChanged(nameof(AllowableValue));
            }
        }

        public override bool Wrong
        {
            // Wrong and Counter use typed delegates, Func<bool> and Func<int>, so their values
            // never pass through object.
            get => WrongGetter != null ? WrongGetter() : base.Wrong;
            set
            {
                if (WrongSetter == null)
                {
                    base.Wrong = value;
                    return;
                }
                WrongSetter(value);
                NotifyParamPropertyChanged(nameof(Wrong));
            }
        }

        public override int Counter
        {
            // Setting Counter = 5 with a CounterSetter calls CounterSetter(5) and then raises the
            // notice for Counter; without one, base.Counter takes 5.
            get => CounterGetter != null ? CounterGetter() : base.Counter;
            set
            {
                if (CounterSetter == null)
                {
                    base.Counter = value;
                    return;
                }
                CounterSetter(value);
                NotifyParamPropertyChanged(nameof(Counter));
            }
        }
    }
}
