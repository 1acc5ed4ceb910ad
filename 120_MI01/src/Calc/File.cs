/*
 * Holds the norms for one gas component and evaluates them at a given concentration. A component
 * is configured through chained setters that return the same instance. These set concentration
 * ranges, an absolute uncertainty line and a relative uncertainty value each tied to a
 * concentration range, a table of piecewise linear result uncertainties, and an SKO norm. The
 * getters return NaN wherever no norm was configured or the concentration falls outside its range,
 * so callers can tell "no norm" from a real limit. LineFunction supplies the k·x + b lines, and
 * the flag enums carry remarks that combine bitwise.
 */
using System;
using System.Collections.Generic;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using CommonPlugin;
using Rennodex.NaturalGas.Plugins.Base;
using Rennodex.NaturalGas.Plugins.Utils;
using static Rennodex.NaturalGas.Plugins.Utils.Helper;

namespace MI_01.Calc { 
    /// <summary>
    /// Extends the base component with norm settings; instances are built by chaining the Set
    /// methods after the constructor.
    /// </summary>
    public class MIDicComponent : ComponentElement
    {
        #region Public properties
        public AirComponents AirGas { get; private set; }
        /// <summary>
        /// Read by the grading code: when false, the norm checks are skipped and the component is
        /// only marked as not controlled.
        /// </summary>
        public  bool  IsTrueMIComponent { get; set; }
        public SpecialComponents SpecialComponents { get; set; }
        /// <summary>
        /// Opened to infinity on both ends by SetConcentrationRange, so only RjConcentrationRange
        /// keeps the given bounds.
        /// </summary>
        public Range<double> ConcentrationRange { get; private set; }
        public Range<double> RjConcentrationRange { get; private set; }
        #endregion

        #region Private fileds

        /// <summary>
        /// Absolute uncertainty norm as a line k·x + b, applied only inside _absRange.
        /// </summary>
        private LineFunction _absUndefFunction;
        private Range<double> _absRange;

        /// <summary>
        /// Relative uncertainty norm is a single constant, valid only inside _relRange.
        /// </summary>
        private double _relUndefines;
        private Range<double> _relRange;

        /// <summary>
        /// Multiplier used by GetCalcUndefines to turn a concentration into an uncertainty.
        /// </summary>
        private double _k;

        /// <summary>
        /// Piecewise linear result uncertainty: each range maps to its own line, filled by
        /// SetUndefinesResult.
        /// </summary>
        private Dictionary<Range<double>, LineFunction> _undefDic;

        #endregion

        #region Constructor
        public MIDicComponent( string componentName) : base(componentName)
        {
            IsTrueMIComponent = true;
            ConcentrationRange = new Range<double>();
            RjConcentrationRange = new Range<double>();
            _absUndefFunction = new LineFunction();
            _undefDic = new Dictionary<Range<double>, LineFunction>();
            AirGas = AirComponents.NotAir;
            SpecialComponents = SpecialComponents.MainComponents;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Takes the norms of a group component. Both concentration ranges are rebuilt as new
        /// objects, but the line functions, the uncertainty table and the abs/rel ranges are shared
        /// by reference, so a later SetUndefinesResult on either component changes both. SKO
        /// settings, AirGas and IsTrueMIComponent are left as they were.
        /// </summary>
        public void CopyCalcInfo(MIDicComponent groupComponent)
        {
            ConcentrationRange = new Range<double>(groupComponent.ConcentrationRange.MinValue, groupComponent.ConcentrationRange.MaxValue);
            RjConcentrationRange = new Range<double>(groupComponent.RjConcentrationRange.MinValue, groupComponent.RjConcentrationRange.MaxValue);
            _absUndefFunction = groupComponent._absUndefFunction;
            _absRange = groupComponent._absRange;
            _relRange = groupComponent._relRange;
            _relUndefines = groupComponent._relUndefines;
            _undefDic = groupComponent._undefDic; 
            _k = groupComponent._k;
            SpecialComponents = groupComponent.SpecialComponents;
        }

        public MIDicComponent SetSpecialComponent(SpecialComponents specialComponents)
        {
            SpecialComponents = specialComponents;
            return this;
        }

        public MIDicComponent SetConcentrationRange( double min, double max)
        {            
            RjConcentrationRange.SetRange(min, max);
            ConcentrationRange.SetRange(double.NegativeInfinity, double.PositiveInfinity);
            return this;
        }

        public MIDicComponent SetAirGas(AirComponents airGas)
        {            
            AirGas = airGas;            
            return this;
        }

        /// <summary>
        /// Stores the relative uncertainty norm; until this is called GetNormUndefinesRel returns
        /// NaN.
        /// </summary>
        public MIDicComponent SetRelUndefinesCoeff(double min, double max, double value)
        {
            _relRange = new Range<double>(  min, max);
            _relUndefines = value;
            return this;
        }

        public MIDicComponent SetCalcUndefCoeff(double k)
        {
            _k = k;
            return this;
        }

        /// <summary>
        /// Straight proportion, e.g. concentration 2 with _k 0.05 gives 0.1.
        /// </summary>
        public double GetCalcUndefines( double concentration)
        {
            return concentration * _k;  
        }

        /// <summary>
        /// NaN when no relative norm was set or x lies outside its range, otherwise the stored
        /// constant whatever x is.
        /// </summary>
        public double GetNormUndefinesRel( double x)
        {
            if (object.ReferenceEquals(_relRange, null)) return double.NaN;
            if (!_relRange.ValueInRange(x)) return double.NaN;
            return _relUndefines;
        }

        public MIDicComponent SetAbsUndefinesCoeff(double min, double max, double k, double b)
        {
            _absRange = new Range<double>(  min, max);
            _absUndefFunction = new LineFunction(k, b);
            return this;
        }

        /// <summary>
        /// Example: range 0..10, k 0.02, b 0.01, x 5 gives 0.02·5 + 0.01 = 0.11; x 12 gives NaN.
        /// </summary>
        public double GetNormUndefinesAbs( double x)
        {
            if (object.ReferenceEquals(_absRange, null) || object.ReferenceEquals(_absUndefFunction, null)) return double.NaN;
            if (!_absRange.ValueInRange(x)) return double.NaN;
            return _absUndefFunction.GetValue(x);
        }

        /// <summary>
        /// Each call adds one more segment to the table. GetUndefinesResult treats the first added
        /// segment as the lowest and the last as the highest, so segments are expected in ascending
        /// order.
        /// </summary>
        public MIDicComponent SetUndefinesResult(double min, double max, double k, double b)
        {            
            _undefDic.Add( new Range<double>(  min, max), new LineFunction(k, b));
            return this;
        }

        /// <summary>
        /// Uses the first segment, in enumeration order, whose range contains x. When none matches
        /// and force is set, x is extrapolated with the outer lines. Otherwise, including an empty
        /// table, the result is NaN.
        /// </summary>
        public double GetUndefinesResult(double x, bool force)
        {
            foreach (var range in _undefDic)
                if (range.Key.ValueInRange(x)) return range.Value.GetValue(x);

            if (force)
            {
                Range<double> infRange = null, supRange = null;
                LineFunction infFunction = null, supFunction = null;

                // Keeps the first entry as the lower border and overwrites the upper border on
                // each pass, so it ends on the last entry.
                foreach (var range in _undefDic)
                {
                    if (object.ReferenceEquals(infRange, null))
                    {
                        infRange = range.Key;
                        infFunction = range.Value;
                    }
                    supRange = range.Key;
                    supFunction = range.Value;
                }
                if (object.ReferenceEquals(infRange, null) || object.ReferenceEquals(supRange, null)) return double.NaN;
                
                // Example: segments [0,1] and [1,10]; x = -0.5 uses the first line, x = 20 the
                // second. An x that falls in a gap between segments still gives NaN.
                if (x <= infRange.MinValue) return infFunction.GetValue(x);
                if (x >= supRange.MaxValue) return supFunction.GetValue(x);                
            }
            return double.NaN;
        }

        /// <summary>
        /// SKO norm and the range it was set for.
        /// </summary>
        Range<double> SkoRange { get; set; }
        double SKO { get; set; }

        public MIDicComponent SetSKO(double min, double max, double value)
        {
            SkoRange = new Range<double>(  min, max);
            SKO = value;
            return this;
        }

        /// <summary>
        /// NaN until SetSKO has been called, afterwards the stored SKO; x is not compared with
        /// SkoRange.
        /// </summary>
        public double GetSKO(double x)
        {
            if (object.ReferenceEquals(SkoRange, null))
                return double.NaN;
            return this.SKO;
        }

        /// <summary>
        /// A compress factor counts as present when it is neither zero nor NaN.
        /// </summary>
        public bool HaveCompressFactor(TemperatureToken temperatureToken)
        {
            return !Helper.IsZeroOrNanValue(this.GetCompressFactor(temperatureToken));
        }
        /// <summary>
        /// Maps each temperature token to one of the base class compress factors; any other token
        /// gives NaN.
        /// </summary>
        public double GetCompressFactor(TemperatureToken temperatureToken)
        {
            switch (temperatureToken)
            {
                case TemperatureToken.Temp20: return this.CompressFactor00;
                case TemperatureToken.Temp293: return this.CompressFactor15;
                case TemperatureToken.Temp293Modif: return this.CompressFactor20;
            }
            return double.NaN;
        }

        #endregion


      

    }

    /// <summary>
    /// Straight line y = K·x + B used for the uncertainty norms.
    /// </summary>
    public class LineFunction
    {
        public double K { get; set; }
        public double B { get; set; }

        public LineFunction(double k, double b)
        {
            K = k;
            B = b;
        }

        /// <summary>
        /// Defaults to the identity line, so an unset absolute norm returns x itself.
        /// </summary>
        public LineFunction()
        {
            K = 1;
            B = 0;
        }

        public double GetValue( double x)
        {
            return K * x + B;
        }
    }

}

namespace MI_01
{
    /// <summary>
    /// Flag enums: each value is a separate bit, so several remarks can be held in one field.
    /// </summary>
    [Flags]
    public enum MIAccuracyRemarks
    {
        None = 0,
        ConcentrationAboveNorm = 1,
        NotMIComponent = 2,
        BadComponent = 4,
        Less010 = 8,
    }

    [Flags]
    public enum MINormalizeRemarks
    {
        None = 0,
        ConcentrationAboveNorm = 1,
        Mono = 2,
        NormilizeByMidle = 4,
    }

    [Flags]
    public enum MISourceRemarks
    {
        None = 0,
        RjAboveNorm = 1,
        Mono = 2,
        NoControlled = 4,
        NoMIComponent = 8,
        NoRj = 16,
    }

}
