/*
 * Formats a range parameter as text using a format string, and parses edited text back into a
 * single value, a mass range or a list of values. ConvertBack reads the converter parameter (M,
 * RM, SL or SW, any case) to set the limits in _min and _max and the edited field in _what, which
 * the parse helpers then use. The shape of the text picks the result: one number, a mass pair, or
 * several numbers. Anything else keeps PrevValue. Results go through GetNewValue, and messages
 * appear only when CurValue differs from OldValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Text.RegularExpressions;

namespace Rennodex.MSD.Settings.UI
{
    public class RangeToStringEx : DoubleValidationConverter
    {
        #region Fields (2)

        /// <summary>
        /// It is created on first access and reused afterwards. Since the converter keeps per-edit
        /// state in fields, every binding using Instance shares that state.
        /// </summary>
        private static RangeToStringEx _instance;
        /// <summary>
        /// ConvertBack sets this on each call, and GetSingleValue reads it to choose which
        /// SingleValue property receives the parsed number.
        /// </summary>
        private RangeConvert _what;

        #endregion Fields

        #region Properties (1)

        /// <summary>
        /// Gets Instance.
        /// </summary>
        public static RangeToStringEx Instance
        {
            get
            {
                return _instance = _instance ?? new RangeToStringEx();
            }
        }

        #endregion Properties

        #region Enums (1)

        enum RangeConvert
        {
            Mass,
            ScanLength,
            SimWidth
        }

        #endregion Enums

        #region Methods (7)

        // Public Methods (2) 

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var val = value as IFormattable;
            // A value that isn't IFormattable yields a literal error string instead of throwing.
            if (ReferenceEquals(val, null)) return "Error {iFormatble}";
            
            // The parameter serves as the format string and must be non-null. With a null
            // provider, formatting follows the current culture.
            OldValue = val.ToString(parameter.ToString(), null);
            return OldValue;
        }

        private SingleValue GetSingleValue(string value)
        {
            // Exactly one property is set, chosen by _what. The second GetValue argument is 1 for
            // mass and sim width and 0.1 for scan length.
            SingleValue par = new SingleValue();

            switch (_what)
            {
                case RangeConvert.Mass:
                    par.Mass = MakeInRange(GetValue(value, 1));
                    break;
                case RangeConvert.ScanLength:
                    par.ScanLength = MakeInRange(GetValue(value, 0.1));
                    break;
                case RangeConvert.SimWidth:
                    par.SimWidth = MakeInRange(GetValue(value, 1));
                    break;
            }

            return par;
        }

        private static void GetExtr(RangeParameter pValue, out double min, out double max)
        {
            SingleValue x = pValue as SingleValue;
            min = Double.MinValue;
            max = Double.MaxValue;
            if (!ReferenceEquals(x, null))
            {
                // With MinMass 100 and MaxMass 1100, d is 1000, so min is 0.08 and max is 5000.
                // Any parameter that isn't a SingleValue keeps the full double range.
                double d = x.MaxMass - x.MinMass;
                min = d / 12500;
                max = d * 5;
            }
        }

        private RangeParameter ConvertToRangeValue(string value)
        {
            // Numbers may carry a dot fraction. Exactly two are required; otherwise ErrNotRange is
            // shown for changed text and null is returned.
            MatchCollection ms = new Regex(@"(\d+(\.\d+)?)").Matches(value);
            if (ms.Count != 2)
            {
                if (CurValue != OldValue)
                    MessageBox.Show(ErrNotRange);
                return null;
            }

            // The second GetValue arguments are 1 for the lower end and 1200 for the upper end.
            var rp = new RangeValue
                         {
                             MinMass = GetValue(ms[0].Value, 1),
                             MaxMass = GetValue(ms[1].Value, 1200)
                         };

            rp.MinMass = MakeInRange(rp.MinMass);
            rp.MaxMass = MakeInRange(rp.MaxMass);

            // Reversed ends are swapped, so 500 and 100 become the range 100 to 500.
            if (rp.MaxMass < rp.MinMass)
            {
                var t = rp.MaxMass;
                rp.MaxMass = rp.MinMass;
                rp.MinMass = t;
            }
            else if (Math.Abs(rp.MaxMass - rp.MinMass) < Double.Epsilon)
            {
                // Equal ends collapse into a single value at that mass, and ErrSameRange is shown
                // when the text changed.
                var pv = new SingleValue { Mass = rp.MinMass };
                if (OldValue != CurValue)
                    MessageBox.Show(string.Format(ErrSameRange, rp.MinMass, rp.MaxMass));
                OldValue = CurValue;
                return GetNewValue(pv);
            }

            OldValue = CurValue;
            return GetNewValue(rp);
        }

        private RangeParameter ConvertToSingleValue(string value)
        {
            MatchCollection ms = new Regex(@"(\d+(\.\d+)?)").Matches(value);
            if (ms.Count != 1) return null;
            var pv = GetNewValue(GetSingleValue(ms[0].Value));
            // This stores the argument, not CurValue, but ConvertBack passes CurValue here, so the
            // two are the same.
            OldValue = value;
            return pv;
        }

        private RangeParameter ConvertToListValue(string value)
        {
            MatchCollection ms = new Regex(@"(\d+(\.\d+)?)").Matches(value);
            if (ms.Count < 1) return null;

            var pv = new ListValue();
            // For scan length, _min and _max are widened to the full double range before the list
            // entries are parsed, replacing the SL limits set in ConvertBack.
            if (_what == RangeConvert.ScanLength)
            {
                _min = Double.MinValue;
                _max = Double.MaxValue;
            }
            for (int i = 0; i < ms.Count; i++)
            {
                pv.Value.Add(GetSingleValue(ms[i].Value));
            }

            RangeParameter res = GetNewValue(pv);
            OldValue = CurValue;
            return res;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The upper-cased parameter selects the field. M and RM edit mass within 1 to 1200, SL
            // edits scan length and SW edits sim width. RM also sets replaceLimits, so only the
            // mass-pair shape is accepted.
            string dim = parameter.ToString().ToUpperInvariant();
            bool replaceLimits = dim == "RM";

            switch (dim)
            {
                case "M":
                case "RM":
                    _min = 1;
                    _max = 1200;
                    _what = RangeConvert.Mass;
                    break;
                case "SL":
                    // With no previous value, the scan length limits default to 0 to 359700;
                    // otherwise PrevValue supplies them.
                    if (PrevValue == null)
                    {
                        _min = 0;
                        _max = 359700;
                    }
                    else
                        PrevValue.GetMinMaxScanLength(out _min, out _max);
                    _what = RangeConvert.ScanLength;
                    break;
                case "SW":
                    if (PrevValue == null)
                    {
                        _min = 0.1;
                        _max = 10;
                    }
                    else
                        PrevValue.GetMinMaxSimWidth(out _min, out _max);
                    // Whichever branch ran above, the sim width limits end up as 0.1 to 10.
                    _min = 0.1;
                    _max = 10;
                    _what = RangeConvert.SimWidth;
                    break;
            }

            PrepereConvertBack((string)value);
            // The shapes are tried in order: single number, then a mass pair (only when editing
            // mass), then a list.
            if (Utils.IsSingleFloatValue(CurValue) && !replaceLimits)
            {
                var p = ConvertToSingleValue(CurValue);
                // A parameter built from text always gets Duration set to NaN.
                p.Duration = Double.NaN;
                return p;
            }
            else if (_what == RangeConvert.Mass && Utils.IsRangeDoubleValue(CurValue))
            {
                // OldValue is saved because ConvertToRangeValue overwrites it. If RM text
                // collapses to one mass, the saved text is restored and PrevValue is kept, so RM
                // yields only a real range.
                string s = OldValue;

                var p = ConvertToRangeValue(CurValue);

                if (replaceLimits && p is ISingleValue)
                {
                    OldValue = s;
                    return PrevValue;
                }
                else
                {
                    p.Duration = Double.NaN;
                    return p;
                }

            }
            else if (Utils.IsMultiFloatValue(CurValue) && !replaceLimits)
            {
                var p = ConvertToListValue(CurValue);
                p.Duration = Double.NaN;
                return p;
            }

            // Text of no recognised shape shows ErrNotNumber once per changed text and returns the
            // previous parameter unchanged.
            if (OldValue != CurValue)
                MessageBox.Show(ErrNotNumber);
            OldValue = CurValue;
            return PrevValue;
        }

        #endregion Methods
    }
}
