/*
 * Accepts a value only if it converts to a double inside the inclusive range set by Min and Max on
 * the rule.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using Rennodex.MSD.Settings.UI.Properties;

namespace Rennodex.MSD.Settings.UI
{
    public class MinMaxValidationRule : ValidationRule
    {
        #region Fields (3)

        /// <summary>
        /// These are public, static and writable, so assigning them changes the messages for every
        /// instance.
        /// </summary>
        public static string ErrRange = Resources.MinMaxValidationRule_ErrRange;
        public static string ErrFormat = Resources.MinMaxValidationRule_ErrFormat;
        /// <summary>
        /// Both limits default to 0, so a rule whose limits are never set accepts only 0.
        /// </summary>
        private double _min;
        private double _max;

        #endregion Fields

        #region Properties (2)

        public double Min
        {
            get { return _min; }
            set { _min = value; }
        }

        public double Max
        {
            get { return _max; }
            set { _max = value; }
        }

        #endregion Properties
        #region Methods (0)
        #region Public Methods (1) 
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            double x;
            try
            {
                // The invariant culture fixes '.' as the decimal separator whatever the user's
                // locale is.
                x = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return new ValidationResult(false, ErrFormat);
            }
            // The range message is formatted with the Min and Max in force at that moment.
            return Min <= x && x <= Max ? ValidationResult.ValidResult : new ValidationResult(false, string.Format(ErrRange, Min, Max));
        } 
        #endregion
        #endregion
    }
}
