/*
 * A4Extra is a generic extension bag of ten nullable numbers, ten strings and one dynamic value,
 * reused as the extra member throughout the model. A4InjectionExtra derives from it to add source
 * details. A4Source describes a source by an address list, a port, a name and a local flag.
 */
namespace Analytic4.Model
{
    public class A4Extra
    {
        public double? number0 { get; set; }
        public double? number1 { get; set; }
        public double? number2 { get; set; }
        public double? number3 { get; set; }
        public double? number4 { get; set; }
        public double? number5 { get; set; }
        public double? number6 { get; set; }
        public double? number7 { get; set; }
        public double? number8 { get; set; }
        public double? number9 { get; set; }
        public string string0 { get; set; }
        public string string1 { get; set; }
        public string string2 { get; set; }
        public string string3 { get; set; }
        public string string4 { get; set; }
        public string string5 { get; set; }
        public string string6 { get; set; }
        public string string7 { get; set; }
        public string string8 { get; set; }
        public string string9 { get; set; }
        /// <summary>
        /// Typed dynamic, so anything can be stored here and member access is checked only at run
        /// time.
        /// </summary>
        public dynamic values { get; set; }
    }

    public class A4InjectionExtra : A4Extra
    {
        public string a31_source { get; set; }

        public A4Source a4_source { get; set; }

        public string service_channel_connection_id { get; set; }
    }

    public class A4Source
    {
        /// <summary>
        /// ip is an array, so one source can list several addresses; port is kept as a string, not
        /// a number.
        /// </summary>
        public string[] ip { get; set; }

        public string port { get; set; }

        public string name { get; set; }

        public bool is_local { get; set; }
    }
}
