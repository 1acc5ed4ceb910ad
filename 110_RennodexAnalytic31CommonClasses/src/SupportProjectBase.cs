/*
 * Describes a project with a name, an icon and a list of passport fields; the icon and the list
 * are built from strings on first access and then cached. ToPassportFields parses a text in which
 * '@' separates fields, '|' separates entries within a field and '=' splits each entry into key
 * and value. The recognized keys set the path, value type, name and default value of a field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Rennodex.Analytic31.CommonClasses
{
    public class SupportProjectBase
    {
        protected Brush _icon;
        protected string _iconStr;
        protected string _passportFieldsInfo;

        private List<PassportField> _passportFields;

        public SupportProjectBase()
        {
        }

        public SupportProjectBase(string name, string icon, string passportFieldsInfo)
        {
            Name = name;
            _iconStr = icon;
            _passportFieldsInfo = passportFieldsInfo;
        }

        public string Name { get; set; }

        public Brush Icon
        {
            // If GuiUtils.ConvertToBrush returns null, nothing is cached and the conversion is
            // tried again on the next read.
            get { return _icon ?? (_icon = GuiUtils.ConvertToBrush(_iconStr)); }
        }

        public List<PassportField> PassportFields
        {
            // ToPassportFields returns an empty list for null or empty text, so this property does
            // not return null, and the list is built at most once per instance.
            get { return _passportFields ?? (_passportFields = ToPassportFields(_passportFieldsInfo)); }
        }

        /// <summary>
        /// Order matters inside a field: "value" is converted by the ValueType in effect at that
        /// moment. "key=T|type=double|value=1.5" gives a Double field with default 1.5. If value
        /// comes before type, the text "1.5" is stored first and the later type entry overwrites it
        /// with 0. Any exception, for example a recognized key with no '=' part, ends parsing;
        /// fields added before it are kept and the rest are dropped.
        /// </summary>
        private static List<PassportField> ToPassportFields(string fieldsInfo)
        {
            var result = new List<PassportField>();
            try
            {
                if (string.IsNullOrEmpty(fieldsInfo))
                    return result;                

                foreach (var field in fieldsInfo.Split('@'))
                {
                    // Each field starts as a String user field; a field whose text never gives a
                    // "key" entry keeps an empty Path and is dropped at the end.
                    var passportField = new PassportField(null) { FieldType = PassportFieldType.UserField }.SetValueType(PassportValueType.String);

                    foreach (var info in field.Split('|'))
                    {
                        var pair = info.Split('=').ToArray();
                        var key = pair[0];

                        if (Utils.IsSame(key, "key"))
                            passportField.Path = pair[1];
                        else if (Utils.IsSame(key, "type"))
                        {
                            // Type names are lowercased before comparison, and an unrecognized
                            // type name leaves the current type unchanged.
                            var type = pair[1].ToLower();
                            if (Utils.IsSame(type, "string"))
                            {
                                passportField.SetValueType(PassportValueType.String);
                                passportField.DefaultValue = string.Empty;
                            }
                            else if (Utils.IsSame(type, "double"))
                            {
                                passportField.SetValueType(PassportValueType.Double);
                                passportField.DefaultValue = 0d;
                            }
                            else if (Utils.IsSame(type, "int"))
                            {
                                passportField.SetValueType(PassportValueType.Int);
                                passportField.DefaultValue = 0;
                            }
                            else if (Utils.IsSame(type, "bool"))
                            {
                                passportField.SetValueType(PassportValueType.Bool);
                                passportField.DefaultValue = false;
                            }
                            else if (Utils.IsSame(type, "date") || Utils.IsSame(type, "datetime"))
                            {
                                passportField.SetValueType(PassportValueType.DateTime);
                                // A date field's default is the UTC time at which parsing ran; its
                                // "value" entry is ignored below.
                                passportField.DefaultValue = DateTime.UtcNow;
                            }
                        }
                        else if (Utils.IsSame(key, "name"))
                        {
                            passportField.Name = pair[1];
                        }
                        else if (Utils.IsSame(key, "value"))
                        {
                            switch (passportField.ValueType)
                            {
                                case PassportValueType.Double:
                                    passportField.DefaultValue = Utils.ToDouble(pair[1]);
                                    break;
                                case PassportValueType.Int:
                                    passportField.DefaultValue = (int)Utils.ToDouble(pair[1]);
                                    break;
                                case PassportValueType.Bool:
                                    passportField.DefaultValue = Utils.ToDouble(pair[1]) > 0;
                                    break;
                                case PassportValueType.DateTime:
                                    break;
                                default:
                                    passportField.DefaultValue = pair[1];
                                    break;
                            }

                        }
                    }
                    if (!string.IsNullOrEmpty(passportField.Path))
                        result.Add(passportField);
                }
            }
            catch (Exception)
            {

            }
            return result;
        }
    }
}
