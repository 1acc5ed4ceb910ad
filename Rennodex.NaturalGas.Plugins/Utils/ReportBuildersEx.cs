using System;
using System.Globalization;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.IO.Reporting;
using Rennodex.NaturalGas.Plugins.Base;

namespace Rennodex.NaturalGas.Plugins.Utils
{
    /// <summary>
    /// HTML report of a calculation with BaseSettings, with the value formatting its reports use.
    /// </summary>
    public abstract class WebReportBuilderBaseEx<T> : WebReportBuilderBase<T> where T : BaseSettings
    {
        protected T Settings { get { return Options; } }

        /// <summary>
        /// "-" for NaN; a negative roundDigit prints the value as it is, 0 rounds to the settings'
        /// ReportRoundLength significant digits, any other value to that many.
        /// </summary>
        protected string ToString(double value, int roundDigit = -1)
        {
            if (double.IsNaN(value))
                return "-";
            if (roundDigit < 0)
                return value.ToString(CultureInfo.CurrentCulture);
            int digits;
            double result = value.RoundMd(roundDigit == 0 ? Options.ReportRoundLength : roundDigit, out digits);
            return result.DoubleToString(digits);
        }

        /// <summary>
        /// "value ± uncertainty": the uncertainty to uncertDigits significant digits, the value to
        /// the same decimals.
        /// </summary>
        protected string ToString(double value, double uncertainty, int uncertDigits)
        {
            if (double.IsNaN(uncertainty))
                return ToString(value, 0);
            int digits;
            double u = uncertainty.RoundMd(uncertDigits, out digits);
            return string.Format("{0} ± {1}", Helper.Round(value, digits).DoubleToString(digits), u.DoubleToString(digits));
        }

        protected static string ToString(int value)
        {
            return value.ToString(CultureInfo.CurrentCulture);
        }

        protected static string ToString(DateTime value)
        {
            return value.ToString("d", CultureInfo.CurrentCulture);
        }

        protected static string ToString(bool value)
        {
            return value.ConvertToString();
        }

        protected static string ToString(TemperatureToken value)
        {
            return value.ConvertToString() + " °C";
        }

        /// <summary>
        /// Injection time and number.
        /// </summary>
        protected static string ToString(Injection injection)
        {
            return string.Format("{0} №{1}", injection.InjectionTime, injection);
        }

        protected string ToRight(string text)
        {
            return "<div align=\"right\">" + text + "</div>";
        }

        protected static string ToCenter(string text)
        {
            return "<center>" + text + "</center>";
        }

        /// <summary>
        /// The value to decimals decimals with a decimal comma.
        /// </summary>
        protected static string ToStringComma(double value, int decimals)
        {
            return double.IsNaN(value) ? "-" : Helper.Round(value, decimals).ToString("F" + decimals, CultureInfo.InvariantCulture).Replace('.', ',');
        }

        /// <summary>
        /// RoundStr that shows NaN as "-" and keeps negative decimals at 0.
        /// </summary>
        protected static string RoundStrEx(double value, int decimals)
        {
            return RoundStr(value, Math.Max(decimals, 0));
        }

        protected static string SDRoundStrEx(double value, int digits)
        {
            return SDRoundStr(value, digits);
        }
    }

    /// <summary>
    /// Column kinds of an XML report: a column that may stay empty, text aligned left.
    /// </summary>
    public enum TypeColumn
    {
        Nullable,
        TextLeft,
    }

    /// <summary>
    /// XML report of a calculation with BaseSettings.
    /// </summary>
    public abstract class XmlReportBuilderBaseEx<T> : XmlReportBuilderBase<T> where T : BaseSettings
    {
        protected T Settings { get { return Options; } }

        protected void AddColumn(string name, Type type, TypeColumn kind)
        {
            AddColumn(name, type);
        }

        protected void AddColumnWV(string name, object value, TypeColumn kind)
        {
            AddColumnWV(name, value);
        }
    }
}
