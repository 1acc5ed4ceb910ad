/*
 * Adapts CAN parameters to the panel's Param model. CanParamPm3 takes its measured and controlled
 * values from two CanNumberParam objects and its error state from another Param. It forwards any
 * change on them as changes of Controlled, Measured and Wrong. CanFlagParamPm3 exposes one
 * ICanFlag as a boolean Measured value, and CanErrorParam also reports that same flag as Wrong.
 * The number parameters and flags hold the actual data; these classes read, write and re-announce
 * it.
 */
using System.ComponentModel;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.MSD.Properties;
using Rennodex.Panel.Periphery.Common.Helpers;
using NotifyPropertyChanged = Rennodex.Panel.Common.Helpers.NotifyPropertyChanged;

namespace Rennodex.Panel.MSD.Model
{
    class CanParamPm3 : Param
    {
        private CanNumberParam _measuredParam;
        public static string MeasuredParamPropertyName = "MeasuredParam";

        public CanParamPm3(string deviceId, int deviceNumber, string paramId, ParamInfos infos, IInstrument owner) : base(
            deviceId, deviceNumber, paramId, infos, owner)
        {
        }

        public CanParamPm3(string deviceId, int deviceNumber, string paramId, ParamInfo info, IInstrument owner) : base(
            deviceId, deviceNumber, paramId, info, owner)
        {
        }

        public CanParamPm3(Param param) : base(param)
        {
        }

        /// <summary>
        /// Reads return null and writes are ignored until MeasuredParam is assigned; otherwise the
        /// value is that parameter's formula result.
        /// </summary>
        public override object Measured
        {
            get => _measuredParam?.Value;
            set
            {
                if (_measuredParam == null) return;
                _measuredParam.Value = value;
                RaisePropertyChanged(nameof(Measured));
            }
        }

        public CanNumberParam MeasuredParam
        {
            get => _measuredParam;
            set
            {
                // Detaches from the old parameter before replacing it so its later changes no
                // longer reach this object, then attaches to the new one.
                if (_measuredParam != null)
                {
                    MeasuredParam.PropertyChanged -= ParamPropertyChanged;
                }
                SetProperty(ref _measuredParam, value, MeasuredParamPropertyName);
                if (_measuredParam != null)
                {
                    MeasuredParam.PropertyChanged += ParamPropertyChanged;
                }
            }
        }

        public static string ControlledParamPropertyName = "ControlledParam";

        private CanNumberParam _controlledParam;

        public CanNumberParam ControlledParam
        {
            get => _controlledParam;
            set
            {
                // Same swap as MeasuredParam: only the currently assigned parameter stays
                // subscribed.
                if (_controlledParam != null)
                {
                    ControlledParam.PropertyChanged -= ParamPropertyChanged;
                }
                SetProperty(ref _controlledParam, value, ControlledParamPropertyName);
                if (_controlledParam != null)
                {
                    ControlledParam.PropertyChanged += ParamPropertyChanged;
                }
            }
        }

        public const string WrongParamPropertyName = "WrongParam";
        private Param _wrongParam;
        /// <summary>
        /// Its Measured value drives Wrong; it is subscribed in the same way as the number
        /// parameters.
        /// </summary>
        public Param WrongParam
        {
            get => _wrongParam;
            set
            {
                if (_wrongParam != null)
                {
                    _wrongParam.PropertyChanged -= ParamPropertyChanged;
                }
                SetProperty(ref _wrongParam, value, WrongParamPropertyName);
                if (_wrongParam != null)
                {
                    _wrongParam.PropertyChanged += ParamPropertyChanged;
                }
            }
        }
        private void ParamPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The handler checks neither sender nor property name, so one change on any source
            // re-announces all three values.
            RaisePropertyChanged(nameof(Controlled), nameof(Measured), nameof(Wrong));
        }

        public override object Controlled
        {
            get => ControlledParam?.Value;
            set
            {
                if (ControlledParam == null)
                    return;
                ControlledParam.Value = value;
                RaisePropertyChanged(nameof(Controlled));
            }
        }
        public override bool Wrong
        {
            get
            {
                // Wrong is true only when WrongParam.Measured is a boxed bool true; a boxed 1, the
                // string "true" or a missing WrongParam all give false.
                if (WrongParam == null) return false;
                
                var trueValue = true;
                return trueValue.Equals(WrongParam?.Measured);
            }
            set { }
        }
    }
    
    /// <summary>
    /// Boolean Param over a single ICanFlag. Measured needs _flag, which only the constructor
    /// taking an ICanFlag assigns.
    /// </summary>
    class CanFlagParamPm3 : Param
    {
        private CanParam _measuredParam;
        public static string MeasuredParamPropertyName = "MeasuredParam";

        public CanFlagParamPm3(string deviceId, int deviceNumber, string paramId, ParamInfos infos, IInstrument owner) : base(
            deviceId, deviceNumber, paramId, infos, owner)
        {
        }

        public CanFlagParamPm3(string deviceId, int deviceNumber, string paramId, ParamInfo info, IInstrument owner) : base(
            deviceId, deviceNumber, paramId, info, owner)
        {
        }

        public CanFlagParamPm3(Param param) : base(param)
        {
        }

        public CanFlagParamPm3(string deviceId, int deviceNumber, string paramId, ParamInfos infos, IInstrument owner, ICanFlag canParam) : base(
            deviceId, deviceNumber, paramId, infos, owner)
        {
            _flag = canParam;
            // Every Value or UintValue change on the flag, including refreshes triggered by
            // sibling flags writing the shared word, surfaces as a Measured change.
            _flag.PropertyChanged += CanPropertyChanged;

        }
        protected virtual void CanPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(Measured));
        }

        protected readonly ICanFlag _flag;
        public override object Measured
        {
            get => _flag.Value;
            set
            {
                // Only a boxed bool true sets the flag; any other value, including null, sets it
                // false.
                _flag.Value = true.Equals(value);
                RaisePropertyChanged(nameof(Measured));
            }
        }

        public CanParam MeasuredParam
        {
            get => _measuredParam;
            // Stored and announced only; nothing in this class subscribes to it or reads it.
            set => SetProperty(ref _measuredParam, value, MeasuredParamPropertyName);
        }
    }

    /// <summary>
    /// Reports the same flag twice, as Measured from the base class and as Wrong, so setting either
    /// one changes the other.
    /// </summary>
    class CanErrorParam : CanFlagParamPm3
    {
        private readonly System.Threading.Timer _resetTimer;
        public CanErrorParam(string deviceId, int deviceNumber, string paramId, ParamInfos infos, IInstrument owner) : base(
            deviceId, deviceNumber, paramId, infos, owner)
        {
        }

        public CanErrorParam(string deviceId, int deviceNumber, string paramId, ParamInfo info, IInstrument owner) : base(
            deviceId, deviceNumber, paramId, info, owner)
        {
        }

        public CanErrorParam(Param param) : base(param)
        {
        }

        public CanErrorParam(string deviceId, int deviceNumber, string paramId, ParamInfos infos, IInstrument owner, ICanFlag canParam) : base(
            deviceId, deviceNumber, paramId, infos, owner, canParam)
        {
        }

        private void ResetFlag(object state)
        {
            _flag.Value = false;
            RaisePropertyChanged(nameof(Wrong), nameof(Measured));
        }
        public override bool Wrong
        {
            get => _flag.Value;
            set
            {
                _flag.Value = value;
                RaisePropertyChanged(nameof(Wrong));
            }
        }

        /// <summary>
        /// Extends the base handler so that each flag change also refreshes Wrong.
        /// </summary>
        protected override void CanPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.CanPropertyChanged(sender, e);
            RaisePropertyChanged(nameof(Wrong));
        }
    }
}
