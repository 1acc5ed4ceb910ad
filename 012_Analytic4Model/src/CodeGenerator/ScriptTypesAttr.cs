/*
 * Four marker attributes that apply only to properties and are read by reflection: ScriptTypeAttr
 * carries a ScriptTypes value that TypeToString emits as the type name, and NullAttr adds a null
 * union. ScriptIgnoreAttr and NotNullAttr carry no data.
 */
using System;

namespace Analytic4.Model.CodeGenerator
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ScriptIgnoreAttr : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ScriptTypeAttr : Attribute
    {
        public ScriptTypeAttr(ScriptTypes type)
        {
            Type = type;
        }

        public ScriptTypes Type { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class NullAttr : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class NotNullAttr : Attribute
    {
    }
}
