namespace Rennodex.Analytic31.CommonClasses
{
    public enum PassportFieldType
    {
        /// <summary>A field the user defined for a support project.</summary>
        UserField
    }

    public enum PassportValueType
    {
        String,
        Double,
        Int,
        Bool,
        DateTime
    }

    /// <summary>A field of the sample passport: where its value is kept, its name, type and default value.</summary>
    public class PassportField
    {
        public PassportField(object value)
        {
            Value = value;
        }

        public object Value { get; set; }
        public PassportFieldType FieldType { get; set; }
        /// <summary>Key of the value in the passport.</summary>
        public string Path { get; set; }
        public string Name { get; set; }
        public object DefaultValue { get; set; }
        public PassportValueType ValueType { get; private set; }

        public PassportField SetValueType(PassportValueType valueType)
        {
            ValueType = valueType;
            return this;
        }
    }
}
